/*
 * These tests check that IniDocument reads a missing file as empty, that a save over a file
 * written by another instance keeps that instance's entries, and that ToString text rebuilds the
 * same document through CreateFromString.
 */
using System.IO;
using System.Linq;
using DocumentCapture;
using Xunit;

namespace DocumentCapture.Tests
{
    public class IniDocumentTests
    {
        [Fact]
        public void MissingFileLoadsEmptyAndGivesDefaults()
        {
            IniDocument doc = new IniDocument();
            doc.Load(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // With nothing loaded, every getter returns the default it is given, and an empty
            // section name is accepted as well.
            Assert.Equal(7, doc.GetValueAsInt("General", "Resolution", 7));
            Assert.Empty(doc.GetSectionKeys("General"));
            Assert.Equal("x", doc.GetValueAsString("", "key", "x"));
        }

        [Fact]
        public void SaveKeepsWhatOtherWritersPutThere()
        {
            string file = Path.GetTempFileName();
            try
            {
                IniDocument first = new IniDocument();
                first.SetValueAsInt("General", "Resolution", 300);
                first.Save(file);

                IniDocument second = new IniDocument();
                second.Load(file);
                // The second instance starts from the first one's file and adds a new section, so
                // the final file must hold both writers' values.
                second.SetValueAsString("Save.FileFormatSettings.PDF", "Quality", "high");
                // Setting null is read back as an empty string rather than as a missing key,
                // because the default "unset" is not returned.
                second.SetValueAsString("General", "StrDocType", null);
                second.Save(file);

                IniDocument read = new IniDocument();
                read.Load(file);
                // Section and key names match regardless of case, so GENERAL and resolution find
                // the value written as General and Resolution.
                Assert.Equal(300, read.GetValueAsInt("GENERAL", "resolution"));
                Assert.Equal("high", read.GetValueAsString("Save.FileFormatSettings.PDF", "Quality", null));
                Assert.Equal("", read.GetValueAsString("General", "StrDocType", "unset"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TextRoundTripsThroughCreateFromString()
        {
            IniDocument doc = new IniDocument();
            // The float 8.27f widens to about 8.2700005 as a double, so the check compares to five
            // decimal places.
            doc.SetValueAsDouble("General", "Width", 8.27f);
            // The assertions below require the dotted section name with a space, and the value
            // containing '=', to come back whole after the text is parsed again.
            doc.SetValueAsString("DCEX.My Scanner", "name0", "a=b");
            IniDocument copy = new IniDocument();
            copy.CreateFromString(doc.ToString());
            Assert.Equal(8.27, copy.GetValueAsDouble("General", "Width", 0), 5);
            Assert.Equal("a=b", copy.GetValueAsString("DCEX.My Scanner", "name0", null));
            Assert.Equal(new[] { "name0" }, copy.GetSectionKeys("DCEX.My Scanner").ToArray());
        }
    }
}
