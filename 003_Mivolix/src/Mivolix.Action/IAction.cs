namespace Mivolix.Action
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// One configured action: collects files, runs them in DoAction and saves itself to a file that
    /// its factory's Create reads back. User-visible failures are thrown as ActionException.
    /// </summary>
    public interface IAction
    {
        Guid Id { get; set; }

        string Name { get; set; }

        Guid TypeId { get; }

        event ProgressChangedEventHandler ProgressChanged;

        void AddFile(IFileInfo fileInfo);

        void DoAction();

        bool Cancel();

        void Save(string fileName);

        void SetParameter(string name, object value);
    }

    /// <summary>
    /// The class named "Mivolix.Action.ActionFactory" in an action module.
    /// </summary>
    public interface IActionFactory
    {
        /// <summary>
        /// The action saved in <paramref name="fileName"/>, or null for a type id the factory does not make.
        /// </summary>
        IAction Create(Guid typeId, string fileName);
    }

    /// <summary>
    /// A file handed to an action.
    /// </summary>
    public interface IFileInfo
    {
        string FileName { get; }

        object GetProperty(string name);
    }

    /// <summary>
    /// A failure of an action whose message is shown to the user.
    /// </summary>
    [Serializable]
    public class ActionException : Exception
    {
        public ActionException(string message)
            : base(message)
        {
        }

        public ActionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ActionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
