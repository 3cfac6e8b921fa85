/*
 * Maps an action type GUID to a print action. Only the one GUID held here is supported, and Create
 * rebuilds a PrintActionImpl from an XML file, returning null for any other GUID.
 */
namespace Mivolix.Action
{
    using System;
    using Mivolix.Action.Print;

    public class ActionFactory : IActionFactory
    {
        private readonly Guid printActionGuid = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == printActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if (typeId != printActionGuid)
            {
                return null;
            }

            // XmlSerializer hands the reading to PrintActionImpl.ReadXml because that class
            // implements IXmlSerializable.
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(Mivolix.Action.Print.PrintActionImpl));
            using (System.IO.StreamReader r = new System.IO.StreamReader(fileName))
            {
                return (PrintActionImpl)s.Deserialize(r);
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[] { printActionGuid };
        }
    }
}
