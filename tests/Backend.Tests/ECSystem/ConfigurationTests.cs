/*
 * Checks the process-wide ConfigurationRoot against the ecom.config that sits in the application
 * folder of the tests. It covers finding and parsing that file, XPath lookups relative to its root
 * element, and reading app settings as strings or as integer arrays. It also covers overriding
 * settings in memory and resolving paths. ConfigurationRoot is static state shared with the other
 * test classes, so the changes made to TestArray and to the environment variable are undone in
 * finally blocks. The expected values, such as TestArray 3,1,2 and the label configured, must
 * match what ecom.config holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using RENRALIO.ECSystem.Configuration;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// ConfigurationRoot, reading the ecom.config in the application folder.
    /// </summary>
    public class ConfigurationTests
    {
        [Fact]
        public void FindsEcomConfigInTheApplicationFolder()
        {
            // ResolvePath turns the bare file name into a path under the application folder, so
            // this also checks that the file sits beside the tests. Node is the document element.
            Assert.True(File.Exists(ConfigurationRoot.ResolvePath("ecom.config")));
            Assert.Equal("ECConfiguration", ConfigurationRoot.Node.Name);

            // The XPath is evaluated relative to the ECConfiguration element, hence the leading
            // './'.
            XmlNodeList extensions = ConfigurationRoot.SelectNodes("./Extensions/Extension");
            Assert.Contains(extensions.Cast<XmlNode>(), n => n.Attributes["assemblyPath"].Value == "StandInRepository.dll");
            // The predicate picks the Extension entry for this test assembly. The path ends in an
            // attribute, so the node returned is that attribute and Value is its text.
            Assert.Equal("configured", ConfigurationRoot.SelectNode("./Extensions/Extension[@assemblyPath='Backend.Tests.dll']/TypeSetting/Parameters/@label").Value);
            // A path that matches nothing gives null, while a null path is rejected with
            // ArgumentNullException rather than treated as no match.
            Assert.Null(ConfigurationRoot.SelectNode("./NoSuchSection"));
            Assert.Throws<ArgumentNullException>(() => ConfigurationRoot.SelectNode(null));
        }

        [Fact]
        public void AnswersAppSettingsFromEcomConfig()
        {
            Assert.Equal("from ecom.config", ConfigurationRoot.GetAppSetting("TestSetting"));
            // A key missing from appSettings gives null, neither an exception nor an empty string.
            Assert.Null(ConfigurationRoot.GetAppSetting("NoSuchSetting"));
            // The comma-separated value is parsed into ints in the order written: 3,1,2 becomes
            // {3, 1, 2}.
            Assert.Equal(new[] { 3, 1, 2 }, ConfigurationRoot.GetAppSettingArray("TestArray"));
            // A missing key gives a null array, unlike the empty value further down, which gives
            // an empty array.
            Assert.Null(ConfigurationRoot.GetAppSettingArray("NoSuchSetting"));
        }

        [Fact]
        public void SetAppSettingChangesTheSettingInMemory()
        {
            // Kept so the finally block can put TestArray back for the other tests, which expect
            // 3,1,2.
            string original = ConfigurationRoot.GetAppSetting("TestArray");
            try
            {
                ConfigurationRoot.SetAppSetting("TestArray", "7,8");
                Assert.Equal(new[] { 7, 8 }, ConfigurationRoot.GetAppSettingArray("TestArray"));

                // An empty value yields an empty array, neither null nor a FormatException.
                ConfigurationRoot.SetAppSetting("TestArray", "");
                Assert.Empty(ConfigurationRoot.GetAppSettingArray("TestArray"));

                // A piece that is not an integer fails only when the array is read, not when the
                // value is set.
                ConfigurationRoot.SetAppSetting("TestArray", "1,x");
                Assert.Throws<FormatException>(() => ConfigurationRoot.GetAppSettingArray("TestArray"));
            }
            finally
            {
                ConfigurationRoot.SetAppSetting("TestArray", original);
            }

            // A key that ecom.config does not hold is kept in memory as well.
            ConfigurationRoot.SetAppSetting("SetAtRunTime", "4,5");
            Assert.Equal(new[] { 4, 5 }, ConfigurationRoot.GetAppSettingArray("SetAtRunTime"));

            // The file on disk is left as it was.
            XmlDocument file = new XmlDocument();
            // A fresh XmlDocument reads the file itself, apart from the copy ConfigurationRoot
            // holds.
            file.Load(ConfigurationRoot.ResolvePath("ecom.config"));
            Assert.Equal("3,1,2", file.SelectSingleNode("//appSettings/add[@key='TestArray']/@value").Value);
        }

        [Fact]
        public void ResolvePathPutsTheApplicationFolderBeforeRelativePaths()
        {
            // The expected paths join this folder and the relative part with a backslash, so
            // ResolvePath is expected to keep that backslash even where the platform separator is
            // '/'.
            string applicationFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            Assert.Equal(applicationFolder + @"\sub\file.txt", ConfigurationRoot.ResolvePath(@"sub\file.txt"));
            // Null passes through as null instead of resolving to the folder itself.
            Assert.Null(ConfigurationRoot.ResolvePath(null));
            // A path with a drive letter stays as it is, also when a variable expands to it.
            Assert.Equal(@"C:\data\file.txt", ConfigurationRoot.ResolvePath(@"C:\data\file.txt"));
            // So does a path rooted at '/' on a platform whose paths start there.
            Assert.Equal(Path.DirectorySeparatorChar == '/' ? "/data/file.txt" : applicationFolder + @"\/data/file.txt", ConfigurationRoot.ResolvePath("/data/file.txt"));
            // The variable name belongs to this test alone. Setting it to null in the finally
            // block removes it from the process environment again.
            Environment.SetEnvironmentVariable("ECSYSTEM_TESTS_ROOT", @"D:\root");
            try
            {
                // The variable is expanded first; the result D:\root\file.txt has a drive letter,
                // so no folder is put before it.
                Assert.Equal(@"D:\root\file.txt", ConfigurationRoot.ResolvePath(@"%ECSYSTEM_TESTS_ROOT%\file.txt"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ECSYSTEM_TESTS_ROOT", null);
            }
        }
    }
}
