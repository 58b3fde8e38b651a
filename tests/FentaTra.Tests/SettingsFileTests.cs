/*
 * Exercises the settings classes end to end: FentaTra<T> with XML files, SsEncryptSettings<T>,
 * whose stored file is not plain XML, and BinarySettings<T>. Each test works in its own temporary
 * folder. It writes the values from Changed, reads them back through a new instance and checks the
 * outcome when Check rejects the data, when the content cannot be read, and when the data cannot
 * be serialised. Sample is the shared data type, and its initial values are the defaults the tests
 * expect after a read is rejected or fails.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace FentaTra.Tests
{
    [Serializable]
    public class Sample
    {
        public string Name { get; set; } = "default";
        public SerializableColor Colour { get; set; } = new SerializableColor();
        public SsType<int> Level { get; set; } = new SsType<int>();
        /// <summary>
        /// Normally null; the tests put a ValueTests instance here to make Write return false.
        /// </summary>
        public object Extra { get; set; }
    }

    /// <summary>
    /// Check returning false makes the loaded file be discarded; the test expects default Data even
    /// though the file holds other values.
    /// </summary>
    public class RejectingSettings : FentaTra<Sample>
    {
        public RejectingSettings(string filename)
            : base(filename)
        { }

        public override bool Check()
        {
            return false;
        }
    }

    public class RejectingBinarySettings : BinarySettings<Sample>
    {
        public RejectingBinarySettings(string filename)
            : base(filename)
        { }

        public override bool Check()
        {
            return false;
        }
    }

    public class SettingsFileTests
    {
        /// <summary>
        /// A new GUID folder on each call (format N, no hyphens) keeps every test's files apart;
        /// the folders are not removed afterwards.
        /// </summary>
        public static string TempFile(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "FentaTra.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        private static Sample Changed()
        {
            return new Sample { Name = "changed", Colour = new SerializableColor(Color.Red), Level = new SsType<int>(true, 5) };
        }

        /// <summary>
        /// Gives a saved XML file that holds the Changed values, for tests that need an existing
        /// file.
        /// </summary>
        private static string ChangedFile()
        {
            FentaTra<Sample> settings = new FentaTra<Sample>(TempFile("changed.xml"));
            settings.Data = Changed();
            settings.Write();
            return settings.FileName;
        }

        [Fact]
        public void XmlFileIsCreatedWrittenAndReadBack()
        {
            string file = TempFile("settings.xml");
            FentaTra<Sample> settings = new FentaTra<Sample>(file);

            // Opening a path with no file yet gives the Sample defaults and creates the file.
            Assert.Equal("default", settings.Data.Name);
            Assert.True(File.Exists(file));

            settings.Data = Changed();
            Assert.True(settings.Write());

            // XmlString returns the current Data as XML: SerializableColor is stored by name in
            // ColorAsString, and SsType as Fixed and Value elements.
            string xml = settings.XmlString();
            Assert.Contains("<ColorAsString>Red</ColorAsString>", xml);
            Assert.Contains("<Fixed>true</Fixed>", xml);
            Assert.Contains("<Value>5</Value>", xml);

            Sample read = new FentaTra<Sample>(file).Data;
            Assert.Equal("changed", read.Name);
            Assert.Equal(Color.Red.ToArgb(), read.Colour.Value.ToArgb());
            Assert.True(read.Level.Fixed);
            Assert.Equal(5, read.Level.Value);

            string copy = TempFile("copy.xml");
            Assert.True(settings.Write(copy));
            FentaTra<Sample> other = new FentaTra<Sample>(TempFile("none.xml"));
            // The copy is held open for reading with FileShare.Read, so Read(copy) has to succeed
            // while another reader has the file open.
            using (new FileStream(copy, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.True(other.Read(copy));
            }
            Assert.Equal("changed", other.Data.Name);

            // ValueTests cannot be serialised, so Write returns false instead of throwing.
            settings.Data.Extra = new ValueTests();
            Assert.False(settings.Write());
            Assert.Equal("changed", new FentaTra<Sample>(copy).Data.Name);
        }

        [Fact]
        public void CheckThatFailsGivesDefaults()
        {
            // The file holds changed, yet the rejecting Check leaves the default name.
            Assert.Equal("default", new RejectingSettings(ChangedFile()).Data.Name);
        }

        [Fact]
        public void UnreadableXmlGoesToTryDeserialize()
        {
            string file = TempFile("settings.xml");
            File.WriteAllText(file, "not xml at all");

            bool called = false;
            // When the file is not XML, the delegate receives the sender and a non-null stream;
            // the Data it sets and its true result become the outcome.
            FentaTra<Sample> settings = new FentaTra<Sample>(file, (sender, stream) =>
            {
                called = stream != null;
                ((FentaTra<Sample>)sender).Data = new Sample { Name = "recovered" };
                return true;
            });
            Assert.Equal("recovered", settings.Data.Name);
            Assert.True(called);

            // With no delegate, the same bad file makes Read return false, sets ErrorMessage and
            // keeps the defaults.
            FentaTra<Sample> plain = new FentaTra<Sample>(file);
            Assert.False(plain.Read());
            Assert.NotNull(plain.ErrorMessage);
            Assert.Equal("default", plain.Data.Name);
        }

        [Fact]
        public void ReplaceTakesTheDataFromTheBytes()
        {
            FentaTra<Sample> settings = new FentaTra<Sample>(TempFile("other.xml"));
            // Replace loads Data from the bytes of a saved XML file; bytes 1,2,3 are not valid, so
            // it returns false and sets ErrorMessage.
            Assert.True(settings.Replace(File.ReadAllBytes(ChangedFile())));
            Assert.Equal("changed", settings.Data.Name);
            Assert.Equal(5, settings.Data.Level.Value);

            Assert.False(settings.Replace(new byte[] { 1, 2, 3 }));
            Assert.NotNull(settings.ErrorMessage);
        }

        [Fact]
        public void EncryptedFileIsNotPlainXmlAndReadsBack()
        {
            string file = TempFile("secret.xml");
            SsEncryptSettings<Sample> settings = new SsEncryptSettings<Sample>(file, null);
            settings.Data = Changed();
            Assert.True(settings.Write());

            // The stored text contains no '<', but both ReadAllText on this class and XmlString
            // give back plain XML.
            string stored = File.ReadAllText(file);
            Assert.DoesNotContain("<", stored);
            Assert.Contains("<Name>changed</Name>", SsEncryptSettings<Sample>.ReadAllText(file));
            Assert.Contains("<Name>changed</Name>", settings.XmlString());

            SsEncryptSettings<Sample> read = new SsEncryptSettings<Sample>(file, null);
            Assert.True(read.Read());
            Assert.Equal("changed", read.Data.Name);
            Assert.Equal(5, read.Data.Level.Value);
        }

        [Fact]
        public void BinaryFileIsCreatedWrittenAndReadBack()
        {
            string file = TempFile("settings.bin");
            BinarySettings<Sample> settings = new BinarySettings<Sample>(file);

            Assert.Equal("default", settings.Data.Name);
            Assert.True(File.Exists(file));

            // BinarySettings is given its data through SetData here rather than by setting Data.
            settings.SetData(Changed());
            Assert.True(settings.Write());

            BinarySettings<Sample> read = new BinarySettings<Sample>(file);
            Assert.Equal("changed", read.Data.Name);
            Assert.Equal(5, read.Data.Level.Value);

            // Check runs on binary reads too, so a rejecting subclass gets defaults from a valid
            // file.
            Assert.Equal("default", new RejectingBinarySettings(file).Data.Name);

            read.Data.Extra = new ValueTests();
            Assert.False(read.Write());
            Assert.Equal("changed", new BinarySettings<Sample>(file).Data.Name);

            // Three bytes that are not a serialised Sample make Read return false.
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            Assert.False(new BinarySettings<Sample>(file).Read());
        }
    }
}
