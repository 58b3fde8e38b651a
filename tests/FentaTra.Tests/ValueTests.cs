/*
 * Tests the static helpers of XmlSettings, plus Encrypter and BinarySerializer. One XML constant
 * holds good values alongside bad ones. ParseType and ParseSsType are checked against it, both for
 * typed reads and for what they return when an element is missing or malformed. The encryption and
 * binary tests check round trips and the results on failure: text returned unchanged, null, or
 * ErrorMessage set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Xunit;

namespace FentaTra.Tests
{
    public class ValueTests
    {
        /// <summary>
        /// The bad cases are the list item x in Numbers, forty in Bad, and seven as the Value of
        /// Broken.
        /// </summary>
        private const string Xml =
            "<Root><Day>Friday</Day><On>true</On><Count>42</Count><Text>hello</Text><Colour>Red</Colour>" +
            "<Names><Item>a</Item><Item>b</Item></Names><Numbers><Item>1</Item><Item>x</Item></Numbers>" +
            "<Bad>forty</Bad><Level><Fixed>true</Fixed><Value>7</Value></Level>" +
            "<Tags><Fixed>false</Fixed><Value><Item>t</Item></Value></Tags><Broken><Fixed>true</Fixed><Value>seven</Value></Broken></Root>";

        [Fact]
        public void ValuesAreReadFromXmlNode()
        {
            string file = SettingsFileTests.TempFile("values.xml");
            File.WriteAllText(file, Xml);
            XmlDocument doc = new XmlDocument();
            // XmlSettings.ReadAllText returns the file's text, or null when the file is missing
            // (see the next test).
            doc.LoadXml(XmlSettings.ReadAllText(file));
            XmlNode root = doc.DocumentElement;

            Assert.Equal(DayOfWeek.Friday, XmlSettings.ParseType<DayOfWeek>(root, "Day"));
            Assert.True(XmlSettings.ParseType<bool>(root, "On"));
            Assert.Equal(42, XmlSettings.ParseType<int>(root, "Count"));
            Assert.Equal("hello", XmlSettings.ParseType<string>(root, "Text"));
            // SerializableColor is parsed from the colour name Red.
            Assert.Equal(Color.Red.ToArgb(), XmlSettings.ParseType<SerializableColor>(root, "Colour").Value.ToArgb());
            // The third argument names the child element holding each list item.
            Assert.Equal(new List<string> { "a", "b" }, XmlSettings.ParseType<List<string>>(root, "Names", "Item"));
            // The unparsable item x becomes 0; the rest of the list is still read.
            Assert.Equal(new List<int> { 1, 0 }, XmlSettings.ParseType<List<int>>(root, "Numbers", "Item"));

            // ParseSsType reads the Fixed and Value children of the named element.
            SsType<int> level = XmlSettings.ParseSsType<int>(root, "Level");
            Assert.True(level.Fixed);
            Assert.Equal(7, level.Value);
            Assert.Equal(new List<string> { "t" }, XmlSettings.ParseSsType<List<string>>(root, "Tags", "Item").Value);
        }

        [Fact]
        public void MissingOrBadValuesGiveNullOrDefault()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Xml);
            XmlNode root = doc.DocumentElement;

            Assert.Null(XmlSettings.ReadAllText(SettingsFileTests.TempFile("missing.xml")));
            Assert.Equal(0, XmlSettings.ParseType<int>(root, "Missing"));
            // The text forty cannot be read as an int, so the result is 0, the same as for a
            // missing element.
            Assert.Equal(0, XmlSettings.ParseType<int>(root, "Bad"));
            Assert.Null(XmlSettings.ParseType<string>(root, "Missing"));
            Assert.Null(XmlSettings.ParseSsType<int>(root, "Missing"));
            // A bad Value makes the whole SsType null, unlike a bad list item, which becomes 0.
            Assert.Null(XmlSettings.ParseSsType<int>(root, "Broken"));
        }

        [Fact]
        public void StringEncryptionRoundTripsOnlyWithItsPassword()
        {
            string cipher = Encrypter.EncryptString("secret text", "pass");

            Assert.NotEqual("secret text", cipher);
            // Throws unless the ciphertext is valid Base64.
            Convert.FromBase64String(cipher);
            Assert.Equal("secret text", Encrypter.DecryptString(cipher, "pass"));
            // A wrong password, or text that was never encrypted, returns the input unchanged
            // instead of throwing.
            Assert.Equal(cipher, Encrypter.DecryptString(cipher, "wrong"));
            Assert.Equal("plain words", Encrypter.DecryptString("plain words", "pass"));
            // A null input gives null, and an empty input gives an empty string.
            Assert.Null(Encrypter.EncryptString(null, "pass"));
            Assert.Equal("", Encrypter.DecryptString("", "pass"));
        }

        [Fact]
        public void BinarySerializerRoundTripsAndReportsFailure()
        {
            BinarySerializer serializer = new BinarySerializer();
            byte[] bytes = serializer.Serialize(new Sample { Name = "bytes" });

            Assert.Equal("bytes", serializer.Deserialize<Sample>(bytes).Name);
            // After a successful call ErrorMessage stays null; a failed call returns null and sets
            // it.
            Assert.Null(serializer.ErrorMessage);

            Assert.Null(serializer.Deserialize<Sample>(new byte[] { 1, 2, 3 }));
            Assert.NotNull(serializer.ErrorMessage);

            // A fresh instance, so the ErrorMessage checked below can only come from this
            // Serialize call.
            BinarySerializer other = new BinarySerializer();
            Assert.Null(other.Serialize(new ValueTests()));
            Assert.NotNull(other.ErrorMessage);
        }
    }
}
