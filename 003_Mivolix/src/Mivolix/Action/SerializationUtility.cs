/*
 * Reads and writes XML content for serializable objects: boolean elements, base64 byte blocks and
 * nested children sent by name to handlers. ParseTree walks an element's children, calls the
 * handler registered for each child's name and skips the rest. Each handler must move the reader
 * past its child, because the loop only stops at the matching end tag or at end of input. The
 * writer records the data length in a bytecount attribute, and the reader checks the decoded
 * length against a count its caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Mivolix.Action
{
    internal static class SerializationUtility
    {

        public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteStartElement(name);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
        {
            //XMLの名前終了、要素の終了、ファイルの終了を対応させます。
            int depth = reader.Depth;
            // An empty element (<name/>) has no children and no end tag.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            for (; ; )
            {
                // The end is checked before each child, so an element with no children
                // (<name></name>) ends at once. Stops without consuming an end tag when input runs
                // out.
                if (reader.EOF == true)
                    return;
                // Depth and name must both match, so an end tag of a deeper element with the same
                // name does not stop the loop.
                if (depth == reader.Depth &&
                    reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name.Equals(elementName) == true)
                    break;

                // Nodes with no registered handler, such as text or comments, are skipped whole.
                if (readerDictionary.ContainsKey(reader.Name) == true)
                    readerDictionary[reader.Name]();
                else
                    SerializationUtility.SkipElement(reader);
            }

            reader.ReadEndElement();
        }

        public static byte[] ReadElementContentsAsBase64Binary(XmlReader reader, int byteCount)
        {
            // This consumes the whole element and leaves the reader after its end tag.
            string base64String = reader.ReadElementContentAsString();
            byte[] dataBytes = Convert.FromBase64String(base64String);
            // For example, 4 decoded bytes against a byteCount of 5 throws here.
            if (byteCount != dataBytes.Length)
                throw new InvalidOperationException();

            return dataBytes;
        }

        public static void WriteElementContentsAsBase64Binary(XmlWriter writer, string name, byte[] data)
        {
            writer.WriteStartElement(name);
            // Invariant culture keeps the count text independent of the machine's locale.
            writer.WriteAttributeString("bytecount", data.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteBase64(data, 0, data.Length);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Takes no arguments, so a handler must reach the reader through state it already holds.
    /// </summary>
    internal delegate void XmlElementFoundEventHandler();
}
