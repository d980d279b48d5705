/*
 * Tests for LibraryLinker, which merges one app folder into another. Before each test the
 * constructor builds a fresh temp tree with a library folder ZApp (handler code in App.xaml.cs,
 * package dependencies, a hint-path reference, and script, asset, C# and dll files) and a minimal
 * target NApp. The class passes itself to the linker as the ILogger, so each reported message
 * lands in messages for exact assertions. The tests then read the patched App.xaml.cs and csproj
 * back as text, and Dispose removes the whole tree.
 */
namespace CybeVik.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor and Dispose wrap each test
    /// and no files carry over between tests.
    /// </summary>
    public class LibraryLinkerTests : IDisposable, ILogger
    {
        /// <summary>
        /// Expected paths join the backslash root given to Link with Sep for the segments the
        /// assertions expect in host form.
        /// </summary>
        private static readonly char Sep = Path.DirectorySeparatorChar;
        /// <summary>
        /// A GUID in the folder name keeps each instance's tree apart from every other test's.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "linker-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> messages = new List<string>();

        void ILogger.Log(string message)
        {
            // The order of calls is kept, and tests compare the whole list, so any extra message
            // fails them.
            messages.Add(message);
        }

        public LibraryLinkerTests()
        {
            // These three pieces (the subscription, the handler method and the field) are what the
            // assertions look for once they are copied into NApp.
            Write(@"ZApp\App.xaml.cs",
                "namespace ZApp\n{\n    sealed partial class App\n    {\n        public App()\n        {\n" +
                "            Framework.App.FrameworkApp.OnFFISetup += App_OnFFISetup;\n" +
                "            frameworkApp = new Framework.App.FrameworkApp(this);\n        }\n" +
                "        private void App_OnFFISetup(Framework.Core.EngineContext engine)\n        {\n" +
                "            FFI.Register(engine);\n        }\n" +
                "        Framework.App.FrameworkApp frameworkApp = null;\n    }\n}\n");
            // Each dependency is expected to come back as a PackageReference with a Version child.
            Write(@"ZApp\project.json", "{ \"dependencies\": { \"Newtonsoft.Json\": \"8.0.3\", \"Microsoft.NETCore.UniversalWindowsPlatform\": \"5.0.0\" } }");
            // The relative HintPath is expected to come back prefixed with the ZApp folder name.
            Write(@"ZApp\LordevelApp.csproj",
                "<Project>\n  <ItemGroup>\n    <Reference Include=\"DatabaseManager\">\n" +
                "      <HintPath>References\\$(Platform)\\$(Configuration)\\DatabaseManager.dll</HintPath>\n" +
                "    </Reference>\n  </ItemGroup>\n</Project>\n");
            Write(@"ZApp\AppCode\main.js", "var a = 1;");
            Write(@"ZApp\Assets\logo.png", "png");
            Write(@"ZApp\FFICode\Ffi.cs", "class Ffi { }");
            Write(@"ZApp\References\DatabaseManager.dll", "dll");
            // The target constructor holds only InitializeComponent, and the subscription line is
            // expected right after it.
            Write(@"NApp\App.xaml.cs",
                "namespace NApp\n{\n    sealed partial class App\n    {\n        public App()\n        {\n" +
                "            this.InitializeComponent();\n        }\n    }\n}\n");
            // The added block must land before this closing tag.
            Write(@"NApp\NApp.csproj", "<Project>\n  <ItemGroup>\n    <Compile Include=\"App.xaml.cs\" />\n  </ItemGroup>\n</Project>\n");
        }

        public void Dispose()
        {
            // Deletes recursively, because linking leaves copied folders under NApp.
            Directory.Delete(root, true);
        }

        private string Real(string relative)
        {
            // Turns backslashes into the host separator, so on Unix "ZApp\Assets\logo.png" becomes
            // root/ZApp/Assets/logo.png.
            return Path.Combine(root, relative.Replace('\\', Sep));
        }

        private void Write(string relative, string text)
        {
            // CreateDirectory makes every missing parent, and WriteAllText needs the folder to
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(Real(relative)));
            File.WriteAllText(Real(relative), text);
        }

        private string Read(string relative)
        {
            return File.ReadAllText(Real(relative));
        }

        private static string WithoutBlankLines(string text)
        {
            // Lets unlink comparisons ignore blank lines and trailing spaces, for example "a
            // \n\nb" becomes "a\nb".
            return string.Join("\n", text.Split('\n').Select(l => l.TrimEnd()).Where(l => l.Length > 0));
        }

        private void Link()
        {
            // The paths are joined with a literal backslash, which is why expected Include values
            // contain root + @"\ZApp".
            new LibraryLinker(this).Link(root + @"\ZApp", root + @"\NApp");
        }

        private static int Count(string text, string part)
        {
            // Splitting "x<a>y<a>" on "<a>" gives three pieces, so the count is 2 non-overlapping
            // matches.
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void Link_PatchesAppXamlAndWritesOneBlock()
        {
            Link();

            Assert.Equal(new[] { "Succesfully lordevel libary is linked to NApp application." }, messages);
            string app = Read(@"NApp\App.xaml.cs");
            // The inserted line is joined with Environment.NewLine, while the method body keeps
            // the "\n" of the ZApp source.
            Assert.Contains("this.InitializeComponent();" + Environment.NewLine + "Framework.App.FrameworkApp.OnFFISetup += App_OnFFISetup;", app);
            Assert.Contains("private void App_OnFFISetup(Framework.Core.EngineContext engine)\n        {\n            FFI.Register(engine);\n        }", app);

            string csproj = Read(@"NApp\NApp.csproj");
            Assert.Equal(1, Count(csproj, "<!-- LordevelLibrary Build Changes  -->"));
            Assert.Equal(1, Count(csproj, "<!-- LordevelLibrary Build Changes Done  -->"));
            // The closing marker must come before </Project>, so the block sits inside the project
            // element.
            Assert.True(csproj.IndexOf("<!-- LordevelLibrary Build Changes Done  -->") < csproj.IndexOf("</Project>"));
            Assert.Contains("<Content Include=\"" + root + @"\ZApp" + Sep + "AppCode" + Sep + "main.js\">", csproj);
            Assert.Contains("<Link>ZApp" + Sep + "AppCode" + Sep + "main.js</Link>", csproj);
            Assert.Contains("<Link>Assets" + Sep + "logo.png</Link>", csproj);
            Assert.Contains("<Compile Include=\"" + root + @"\ZApp" + Sep + "FFICode" + Sep + "Ffi.cs\">", csproj);
            Assert.Contains("<PackageReference Include=\"Newtonsoft.Json\">" + Environment.NewLine + "<Version>8.0.3</Version>", csproj);
            Assert.Contains("<PackageReference Include=\"Microsoft.NETCore.UniversalWindowsPlatform\">" + Environment.NewLine + "<Version>5.0.0</Version>", csproj);
            Assert.Contains("<HintPath>ZApp" + Sep + @"References\$(Platform)\$(Configuration)\DatabaseManager.dll</HintPath>", csproj);
            Assert.DoesNotContain("SDKReference", csproj);
            // The referenced dll is copied under NApp\ZApp.
            Assert.True(File.Exists(Real(@"NApp\ZApp\References\DatabaseManager.dll")));
        }

        [Fact]
        public void Unlink_AfterLink_RestoresNativeApp()
        {
            // Captured before linking, so unlinking is compared against the untouched files.
            string app = Read(@"NApp\App.xaml.cs"), csproj = Read(@"NApp\NApp.csproj");
            Link();
            messages.Clear();

            new LibraryLinker(this).UnLink(root + @"\ZApp", root + @"\NApp");

            Assert.Equal(new[] { "Succesfully lordevel libary is unlinked from NApp application." }, messages);
            // Unlinking must remove the copied ZApp folder as well as revert the text.
            Assert.False(Directory.Exists(Real(@"NApp\ZApp")));
            Assert.Equal(WithoutBlankLines(app), WithoutBlankLines(Read(@"NApp\App.xaml.cs")));
            Assert.Equal(WithoutBlankLines(csproj), WithoutBlankLines(Read(@"NApp\NApp.csproj")));
        }

        [Fact]
        public void MissingFolders_AreReportedByLinkAndUnlink()
        {
            // When both folders are missing, each call reports both problems in a single message.
            string both = "Library source path does not exists." + Environment.NewLine + "Library target path does not exists.";

            new LibraryLinker(this).Link(root + @"\Nothing", root + @"\None");
            new LibraryLinker(this).UnLink(root + @"\Nothing", root + @"\None");

            Assert.Equal(new[] { both, both }, messages);
        }

        [Fact]
        public void SecondLink_ReplacesTheBlock()
        {
            Link();
            // Linking twice must replace the block and the handler instead of adding them a second
            // time.
            Link();

            string csproj = Read(@"NApp\NApp.csproj");
            Assert.Equal(1, Count(csproj, "<!-- LordevelLibrary Build Changes  -->"));
            Assert.Equal(1, Count(csproj, "<Link>ZApp" + Sep + "AppCode" + Sep + "main.js</Link>"));
            Assert.Equal(1, Count(Read(@"NApp\App.xaml.cs"), "private void App_OnFFISetup"));
        }

        [Fact]
        public void AssetTheNativeAppHas_IsNotListed()
        {
            // NApp already has its own Assets\logo.png, so the linked copy must not be listed.
            Write(@"NApp\Assets\logo.png", "own");

            Link();

            Assert.DoesNotContain("logo.png", Read(@"NApp\NApp.csproj"));
        }

        [Fact]
        public void MissingAppXaml_ReportsExceptionAndLeavesCsproj()
        {
            string csproj = Read(@"NApp\NApp.csproj");
            // Without App.xaml.cs the link fails with one exception message, and the csproj must
            // stay byte-identical.
            File.Delete(Real(@"NApp\App.xaml.cs"));

            Link();

            Assert.Single(messages);
            Assert.StartsWith("Exception occured ", messages[0]);
            Assert.Equal(csproj, Read(@"NApp\NApp.csproj"));
        }

        [Fact]
        public void CustomExtensionsSdks_AddSqliteSdkReference()
        {
            // An empty CustomExtensionsSDKs folder is enough to trigger the SDK reference.
            Directory.CreateDirectory(Real(@"ZApp\CustomExtensionsSDKs"));

            Link();

            string csproj = Read(@"NApp\NApp.csproj");
            Assert.Contains("<SDKReference Include=\"wxSQLite.UAP.2015, Version=3.9.1\">", csproj);
            Assert.Contains("<SDKReferenceDirectoryRoot>" + root + @"\ZApp" + Sep + "CustomExtensionsSDKs;$(SDKReferenceDirectoryRoot)</SDKReferenceDirectoryRoot>", csproj);
            // The SDK reference must close inside the marked block.
            Assert.True(csproj.IndexOf("</SDKReference>") < csproj.IndexOf("<!-- LordevelLibrary Build Changes Done  -->"));
        }
    }
}
