/*
 * Links a library project folder into a native app project by editing the native app's App.xaml.cs
 * and .csproj and by copying some files. Link and UnLink each check that both directories exist,
 * store the trimmed paths and folder names in fields, and then call the helper methods, which read
 * those fields. Link injects the FFI handler into App.xaml.cs, copies References and FFIRefs
 * files, and collects Content or Compile items that link to the original files. It then writes all
 * generated XML between two marker comments just before </Project>. UnLink deletes the copied
 * folder, strips the handler text, and removes the marked block.
 */
namespace CybeVik
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;

    internal class LibraryLinker
    {
        private ILogger logger;
        /// <summary>
        /// Set by Link or UnLink before any helper runs; every path the helpers build starts from
        /// these fields.
        /// </summary>
        private string LordevelAppDir = "";
        private string NativeAppDir = "";
        /// <summary>
        /// Last path segment of the matching directory, for example "Lib" for "C:\Apps\Lib".
        /// </summary>
        private string LordevelAppName = "";
        private string NativeAppName = "";
        /// <summary>
        /// Collects Content and Compile items across every LinkLordevelFilesToNative call and is
        /// never cleared, so each instance should run Link only once.
        /// </summary>
        StringBuilder fileReferences = new StringBuilder();
        /// <summary>
        /// Start and end markers that wrap everything Link adds to the .csproj;
        /// UnlinkExistingEntries finds the block by these exact strings, so changing them leaves
        /// older blocks behind.
        /// </summary>
        string BuildChangesStarted = "<!-- LordevelLibrary Build Changes  -->";
        string BuildChangesEnded = "<!-- LordevelLibrary Build Changes Done  -->";
        public LibraryLinker(ILogger logger)
        {
            this.logger = logger;
        }
        /// <summary>
        /// Destination root for copied files: "C:\N" plus "Lib" gives "C:\N\Lib".
        /// </summary>
        private string NativeLordevelFolderPath
        {
            get
            {
                return NativeAppDir + Path.DirectorySeparatorChar + LordevelAppName;
            }
        }
        /// <summary>
        /// Both messages can build up, so a call with two bad paths logs both lines before
        /// returning.
        /// </summary>
        public void Link(string lordevelAppDirPath, string nativeAppDirPath)
        {
            try
            {
                string errMessage = "";
                if (!Directory.Exists(lordevelAppDirPath))  errMessage = "Library source path does not exists." + Environment.NewLine;
                if (!Directory.Exists(nativeAppDirPath)) errMessage += "Library target path does not exists.";

                if (!string.IsNullOrWhiteSpace(errMessage))
                {
                    LogMessage(errMessage);
                    return;
                }

                LordevelAppDir = lordevelAppDirPath; NativeAppDir = nativeAppDirPath;

                // A trailing backslash is cut so that the name lookup below finds the last real
                // segment: "C:\Apps\Lib\" becomes "C:\Apps\Lib", giving the name "Lib"; with no
                // backslash at all, LastIndexOf returns -1 and the whole string is the name.
                if (LordevelAppDir.EndsWith("\\")) LordevelAppDir = LordevelAppDir.Substring(0, LordevelAppDir.Length - 1);
                if (NativeAppDir.EndsWith("\\")) NativeAppDir = NativeAppDir.Substring(0, NativeAppDir.Length - 1);

                LordevelAppName = LordevelAppDir.Substring(LordevelAppDir.LastIndexOf('\\') + 1);
                NativeAppName = NativeAppDir.Substring(NativeAppDir.LastIndexOf('\\') + 1);


                // Runs before the .csproj is read, so if the .csproj read throws later, the
                // App.xaml.cs edit stays in place.
                IncludeFFIChangesInAppXaml();

                // Target folder for the copied References and FFIRefs files; CreateDirectory does
                // nothing if it already exists.
                Directory.CreateDirectory(NativeAppDir + Path.DirectorySeparatorChar + LordevelAppName);

                // Only these top-level config files, when present, are added; each becomes a
                // linked Content item in fileReferences.
                LinkLordevelFilesToNative(LordevelAppDir, "appconfiguration.txt", SearchOption.TopDirectoryOnly);
                LinkLordevelFilesToNative(LordevelAppDir, "appusersettings.txt", SearchOption.TopDirectoryOnly);
                LinkLordevelFilesToNative(LordevelAppDir, "imagelist.txt", SearchOption.TopDirectoryOnly);
                LinkLordevelFilesToNative(LordevelAppDir, "ipaddress.txt", SearchOption.TopDirectoryOnly);
                LinkLordevelFilesToNative(LordevelAppDir, "networkimages.xml", SearchOption.TopDirectoryOnly);
                LinkLordevelFilesToNative(LordevelAppDir, "settings.properties.txt", SearchOption.TopDirectoryOnly);
                LinkLordevelFilesToNative(LordevelAppDir, "automationsettings.xml", SearchOption.TopDirectoryOnly);

                // Each folder that exists is scanned recursively; Assets, References and FFIRefs
                // are treated differently inside LinkLordevelFilesToNative.
                string[] foldersList = new string[] { "Assets", "References", "AppCode", "konythemes", "i18n", "Raw", "FfiManifestFiles", "CWIManifestFiles", "Fonts", "FFIRefs", "FFICode", "functionalmodules" };

                foreach (string folder in foldersList)
                {
                    string folderpath = LordevelAppDir + Path.DirectorySeparatorChar + folder;
                    if (Directory.Exists(folderpath))
                    {
                        LinkLordevelFilesToNative(folderpath, "*", SearchOption.AllDirectories);
                    }
                }
                string ItemGroupEndStr = "</ItemGroup>", containerEndString = "</Project>";


                // ReadAllText throws if the .csproj is missing; the catch below logs it and the
                // csproj is left untouched.
                string NativeAppCsproj = File.ReadAllText(NativeAppDir + Path.DirectorySeparatorChar + NativeAppName + ".csproj");
                if (!string.IsNullOrEmpty(NativeAppCsproj))
                {
                    // Removing an earlier marked block first means that linking twice replaces the
                    // block instead of adding a second one; an empty result means no block was
                    // found, so the original text is kept.
                    string cleanNativeAppCsproj = UnlinkExistingEntries(NativeAppCsproj);
                    if (!string.IsNullOrWhiteSpace(cleanNativeAppCsproj)) NativeAppCsproj = cleanNativeAppCsproj;
                    // The new block goes just before </Project>, so it sits inside the Project
                    // element; a match at index 0 is treated the same as not found.
                    int LineIndex = NativeAppCsproj.IndexOf(containerEndString);
                    if (LineIndex > 0)
                    {
                        string lineToAdd = BuildChangesStarted + Environment.NewLine;
                        lineToAdd += "<ItemGroup>";
                        lineToAdd += fileReferences.ToString();
                        lineToAdd += ItemGroupEndStr;
                        // Appended after the closing tag, so each becomes its own ItemGroup after
                        // the file items.
                        lineToAdd += ConvertProjectJsonToCsproj();
                        // Each helper returns "" when it has nothing to add, so the block may
                        // contain only the file ItemGroup.
                        lineToAdd += AddDllReferences();
                        lineToAdd += LoadSqliteRefs();
                        lineToAdd += Environment.NewLine + BuildChangesEnded + Environment.NewLine;
                        NativeAppCsproj = NativeAppCsproj.Insert(LineIndex, lineToAdd);
                        File.WriteAllText(NativeAppDir + Path.DirectorySeparatorChar + NativeAppName + ".csproj", NativeAppCsproj);
                    }
                }
                LogMessage("Succesfully lordevel libary is linked to " + NativeAppName + " application.");
            }
            catch (Exception ex)
            {
                // Any exception ends the run with its message logged and is not rethrown, so steps
                // already done are not rolled back.
                LogMessage("Exception occured " + ex.Message);
            }
        }
        /// <summary>
        /// Mirrors Link's path checks and name derivation so that it finds the same folder, handler
        /// text and marker block.
        /// </summary>
        public void UnLink(string lordevelAppDirPath, string nativeAppDirPath)
        {
            try
            {
                string errMessage = "";
                if (!Directory.Exists(lordevelAppDirPath)) errMessage = "Library source path does not exists." + Environment.NewLine;
                if (!Directory.Exists(nativeAppDirPath)) errMessage += "Library target path does not exists.";

                if (!string.IsNullOrWhiteSpace(errMessage))
                {
                    LogMessage(errMessage);
                    return;
                }

                LordevelAppDir = lordevelAppDirPath; NativeAppDir = nativeAppDirPath;


                if (LordevelAppDir.EndsWith("\\")) LordevelAppDir = LordevelAppDir.Substring(0, LordevelAppDir.Length - 1);
                if (NativeAppDir.EndsWith("\\")) NativeAppDir = NativeAppDir.Substring(0, NativeAppDir.Length - 1);

                LordevelAppName = LordevelAppDir.Substring(LordevelAppDir.LastIndexOf('\\') + 1);
                NativeAppName = NativeAppDir.Substring(NativeAppDir.LastIndexOf('\\') + 1);
                if (Directory.Exists(NativeAppDir + Path.DirectorySeparatorChar + LordevelAppName))
                {
                    // Recursive delete of the copied References and FFIRefs files under the native
                    // app.
                    Directory.Delete(NativeAppDir + Path.DirectorySeparatorChar + LordevelAppName, true);
                }
                RemoveFFIChangesInAppXaml();
                string NativeAppCsproj = File.ReadAllText(NativeAppDir + Path.DirectorySeparatorChar + NativeAppName + ".csproj");
                if (!string.IsNullOrEmpty(NativeAppCsproj))
                {
                    // The file is rewritten only when a marked block was found and removed.
                    string cleanNativeAppCsproj = UnlinkExistingEntries(NativeAppCsproj);
                    if (!string.IsNullOrWhiteSpace(cleanNativeAppCsproj))
                        File.WriteAllText(NativeAppDir + Path.DirectorySeparatorChar + NativeAppName + ".csproj", cleanNativeAppCsproj);
                }
                LogMessage("Succesfully lordevel libary is unlinked from " + NativeAppName + " application.");
            }
            catch (Exception ex)
            {
                LogMessage("Exception occured " + ex.Message);
            }
        }
        /// <summary>
        /// Escapes MSBuild's special characters as %xx and then XML's, so a path is read back
        /// from the project file as it is.
        /// </summary>
        private static string EscapeForCsproj(string path)
        {
            // "%" is replaced first so that the %xx codes added afterwards are not escaped again:
            // "a;b%" becomes "a%3Bb%25". SecurityElement.Escape then turns XML characters such as
            // & and < into entities for the XML text.
            return System.Security.SecurityElement.Escape(path.Replace("%", "%25").Replace("$", "%24").Replace("@", "%40").Replace("'", "%27").Replace(";", "%3B").Replace("?", "%3F").Replace("*", "%2A"));
        }
        private void LogMessage(string message)
        {
            logger.Log(message);
        }
        /// <summary>
        /// Takes everything from the DatabaseManager reference up to the next &lt;/ItemGroup&gt; in
        /// LordevelApp.csproj and wraps it in its own ItemGroup. Returns "" when that reference is
        /// absent.
        /// </summary>
        private string AddDllReferences()
        {
            string updatedLines = "";
            // The copied span starts at the DatabaseManager reference and ends at the first
            // </ItemGroup> after it, so any references that follow it in the same group come
            // along.
            string ItemGroupStr = "<ItemGroup>", DatabaseManagerRef = "<Reference Include=\"DatabaseManager\">", ItemGroupEndStr = "</ItemGroup>";
            // Throws if LordevelApp.csproj is missing; Link's catch handles it.
            string LordevelAppCsproj = File.ReadAllText(LordevelAppDir + Path.DirectorySeparatorChar + "LordevelApp.csproj");
            if (!string.IsNullOrEmpty(LordevelAppCsproj))
            {
                int LineIndex = LordevelAppCsproj.IndexOf(DatabaseManagerRef);
                if (LineIndex > 0)
                {
                    string DatabaseManagerRefs = LordevelAppCsproj.Substring(LineIndex);
                    int EndLineIndex = DatabaseManagerRefs.IndexOf(ItemGroupEndStr);
                    if (EndLineIndex > 0)
                    {
                        ItemGroupStr += DatabaseManagerRefs.Substring(0, EndLineIndex);
                        string referenceFolderPath = "References\\$(Platform)\\$(Configuration)";
                        // Hint paths are prefixed with the escaped library folder name so that
                        // they resolve from the native project:
                        // "References\$(Platform)\$(Configuration)\x.dll" becomes
                        // "Lib\References\$(Platform)\$(Configuration)\x.dll", which is where
                        // LinkLordevelFilesToNative copied the file.
                        ItemGroupStr = ItemGroupStr.Replace(referenceFolderPath, EscapeForCsproj(LordevelAppName) + Path.DirectorySeparatorChar + referenceFolderPath);
                        referenceFolderPath = "FFIRefs\\";
                        // FFIRefs paths get the same prefix, so "FFIRefs\y.dll" becomes
                        // "Lib\FFIRefs\y.dll".
                        updatedLines = ItemGroupStr.Replace(referenceFolderPath, EscapeForCsproj(LordevelAppName) + Path.DirectorySeparatorChar + referenceFolderPath);
                        updatedLines += ItemGroupEndStr;
                    }
                }
            }
            return updatedLines;
        }
        private string ConvertProjectJsonToCsproj()
        {
            StringBuilder groupItems = new StringBuilder();
            // Throws if project.json is missing, which ends Link through its catch.
            string LordevelAppProjectJson = File.ReadAllText(LordevelAppDir + Path.DirectorySeparatorChar + "project.json");
            if (!string.IsNullOrEmpty(LordevelAppProjectJson))
            {
                //parsing all the json to dictionary
                var result = JsonConvert.DeserializeObject<Dictionary<string, object>>(LordevelAppProjectJson);

                if (result != null && result.ContainsKey("dependencies"))
                {
                    groupItems.AppendLine("<ItemGroup>");
                    //get's the dependencies if the json collection and parse them as string
                    foreach (string dependency in result["dependencies"].ToString().Replace("{", "").Replace("}", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The name keeps its JSON quotes, which become the attribute quotes; only
                        // the version loses them. The pair above gives <PackageReference
                        // Include="Newtonsoft.Json"> with <Version>9.0.1</Version>.
                        string[] singleDep = dependency.Split(':');
                        string reference = singleDep[0].Trim();
                        string version = singleDep[1].Trim().Replace("\"", "");
                        groupItems.AppendLine("<PackageReference Include=" + reference + ">");
                        groupItems.AppendLine("<Version>" + version + "</Version>");
                        groupItems.AppendLine("</PackageReference>");
                    }
                    groupItems.AppendLine("</ItemGroup>");
                }
            }
            return groupItems.ToString();
        }

        private string LoadSqliteRefs()
        {
            StringBuilder groupItems = new StringBuilder();
            // Output is produced only when the library ships a CustomExtensionsSDKs folder;
            // otherwise this returns "".
            if (Directory.Exists(LordevelAppDir + Path.DirectorySeparatorChar + "CustomExtensionsSDKs"))
            {
                groupItems.AppendLine("<ItemGroup>");
                string LordevelAppCsproj = File.ReadAllText(LordevelAppDir + Path.DirectorySeparatorChar + "LordevelApp.csproj");
                if (!string.IsNullOrEmpty(LordevelAppCsproj))
                {
                    // The opening SDKReference tag is copied from the library project up to its
                    // first ">", which is added back, so the library's own Include value and
                    // version are kept.
                    int LineIndex = LordevelAppCsproj.IndexOf("<SDKReference Include=\"wxSQLite.UAP.2015");
                    if (LineIndex > 0)
                    {
                        string SqliteRefs = LordevelAppCsproj.Substring(LineIndex);
                        int EndLineIndex = SqliteRefs.IndexOf(">");
                        if (EndLineIndex > 0)
                        {
                            groupItems.AppendLine(SqliteRefs.Substring(0, EndLineIndex) + ">");
                        }
                    }
                    else
                    {
                        // Used when the library project has no such reference.
                        groupItems.AppendLine("<SDKReference Include=\"wxSQLite.UAP.2015, Version=3.9.1\">");
                    }
                }
                // Closes whichever opening tag was written above.
                groupItems.AppendLine("<Name>wxSQLite for Universal App Platform</Name>");
                groupItems.AppendLine("</SDKReference>");
                groupItems.AppendLine("</ItemGroup>");
                groupItems.AppendLine("<PropertyGroup>");
                // The SDK folder is prepended to SDKReferenceDirectoryRoot, with the existing
                // value kept after the ";", so the referenced SDK can be found in the library
                // folder.
                groupItems.AppendLine("<SDKReferenceDirectoryRoot>" + EscapeForCsproj(LordevelAppDir + Path.DirectorySeparatorChar + "CustomExtensionsSDKs") + ";$(SDKReferenceDirectoryRoot)</SDKReferenceDirectoryRoot>");
                groupItems.AppendLine("</PropertyGroup>");
            }
            return groupItems.ToString();
        }
        /// <summary>
        /// Returns "" when there is no start marker (or it is at index 0); callers read "" as
        /// "nothing to remove".
        /// </summary>
        private string UnlinkExistingEntries(string nativeAppCsprojContent)
        {
            string updatedLines = "";
            if (!string.IsNullOrEmpty(nativeAppCsprojContent))
            {
                int LineIndex = nativeAppCsprojContent.IndexOf(BuildChangesStarted);
                if (LineIndex > 0)
                {
                    string linesToclean = nativeAppCsprojContent.Substring(LineIndex);
                    int EndLineIndex = linesToclean.IndexOf(BuildChangesEnded);
                    if (EndLineIndex > 0)
                    {
                        // With the end marker present, the cut runs through its last character.
                        // Without it, linesToclean stays at everything from the start marker to
                        // the end of the file.
                        linesToclean = linesToclean.Substring(0, EndLineIndex + BuildChangesEnded.Length);
                    }
                    // Replace removes every occurrence of that exact text.
                    nativeAppCsprojContent = nativeAppCsprojContent.Replace(linesToclean, "");
                    updatedLines = nativeAppCsprojContent;
                }
            }
            return updatedLines;
        }
        private void IncludeFFIChangesInAppXaml()
        {
            string LordevelAppAppXamlCS = File.ReadAllText(LordevelAppDir + Path.DirectorySeparatorChar + "App.xaml.cs");
            string NativeAppAppXamlCS = File.ReadAllText(NativeAppDir + Path.DirectorySeparatorChar + "App.xaml.cs");
            if (!string.IsNullOrEmpty(LordevelAppAppXamlCS) && !string.IsNullOrEmpty(NativeAppAppXamlCS))
            {
                // If the handler is already present, the method returns without writing the file,
                // so a second Link adds no duplicate.
                if (NativeAppAppXamlCS.Contains("private void App_OnFFISetup(Framework.Core.EngineContext engine)"))
                    return;

                int LineIndexLoad = LordevelAppAppXamlCS.IndexOf("private void App_OnFFISetup(Framework.Core.EngineContext engine)");
                int LineIndexEnd = LordevelAppAppXamlCS.IndexOf("Framework.App.FrameworkApp frameworkApp = null");
                if (LineIndexLoad > 0 && LineIndexEnd > 0)
                {
                    // Takes the library's text from the handler signature up to the frameworkApp
                    // field declaration, that is, the handler method as it appears between the
                    // two.
                    string lineReplacement = LordevelAppAppXamlCS.Substring(LineIndexLoad, LineIndexEnd - LineIndexLoad);

                    int lineToChange = NativeAppAppXamlCS.IndexOf("public App()");
                    if (lineToChange > 0)
                    {
                        // The handler is inserted right after the first "}" that follows "public
                        // App()" in the native file.
                        LineIndexEnd = NativeAppAppXamlCS.IndexOf("}", lineToChange);
                        if (LineIndexEnd > 0)
                        {
                            NativeAppAppXamlCS = NativeAppAppXamlCS.Insert(LineIndexEnd + 1, Environment.NewLine + lineReplacement);
                        }
                    }
                }

                //Method to add

                LineIndexLoad = LordevelAppAppXamlCS.IndexOf("Framework.App.FrameworkApp.OnFFISetup += App_OnFFISetup");
                // Both library markers must be found before the subscription line is added to the
                // native file.
                LineIndexEnd = LordevelAppAppXamlCS.IndexOf("frameworkApp = new Framework.App.FrameworkApp(this)");
                if (LineIndexLoad > 0 && LineIndexEnd > 0)
                {
                    string lineReplacement = LordevelAppAppXamlCS.Substring(LineIndexLoad, LineIndexEnd - LineIndexLoad);

                    int lineToChange = NativeAppAppXamlCS.IndexOf("this.InitializeComponent()");
                    if (lineToChange > 0)
                    {
                        // A fixed subscription statement is inserted at a set offset from the
                        // start of the InitializeComponent call in the native constructor.
                        NativeAppAppXamlCS = NativeAppAppXamlCS.Insert(lineToChange + 27, Environment.NewLine+ "Framework.App.FrameworkApp.OnFFISetup += App_OnFFISetup;");
                    }

                }
                // Written whenever both files have text, even if neither insertion happened.
                File.WriteAllText(NativeAppDir + Path.DirectorySeparatorChar + "App.xaml.cs", NativeAppAppXamlCS);
            }

        }
        private void RemoveFFIChangesInAppXaml()
        {
            string NativeAppAppXamlCS = File.ReadAllText(NativeAppDir + Path.DirectorySeparatorChar + "App.xaml.cs");
            if (!string.IsNullOrEmpty(NativeAppAppXamlCS))
            {
                int LineIndexLoad = NativeAppAppXamlCS.IndexOf("private void App_OnFFISetup(Framework.Core.EngineContext engine)");
                if (LineIndexLoad > 0)
                {
                    string handlerText = NativeAppAppXamlCS.Substring(LineIndexLoad);
                    // The handler is removed from its signature through the first "}" after it.
                    int handlerEnd = handlerText.IndexOf("}");
                    if (handlerEnd > 0)
                    {
                        handlerText = handlerText.Substring(0, handlerEnd + 1);

                        NativeAppAppXamlCS = NativeAppAppXamlCS.Replace(handlerText, "");
                        // The subscription line is removed only when the handler was found, and
                        // the file is rewritten only in that case.
                        NativeAppAppXamlCS = NativeAppAppXamlCS.Replace("Framework.App.FrameworkApp.OnFFISetup += App_OnFFISetup;", "");
                        File.WriteAllText(NativeAppDir + Path.DirectorySeparatorChar + "App.xaml.cs", NativeAppAppXamlCS);
                    }
                }

            }
        }
        /// <summary>
        /// For each file under folderPath matching fileName, it either copies the file or records a
        /// linked project item in fileReferences. The folder checks look at folderPath, the scanned
        /// root, so files in subfolders follow their root folder's rule.
        /// </summary>
        private void LinkLordevelFilesToNative(
            string folderPath,
            string fileName = "*",
            SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {

            Array.ForEach(Directory.GetFiles(folderPath, fileName, searchOption),
            (originalFileLocation) =>
            {
                FileInfo originalFile = new FileInfo(originalFileLocation);
                string tmpParentPath = NativeLordevelFolderPath;
                if (folderPath.EndsWith("Assets"))
                {
                    // Assets go directly under the native app directory instead of the library
                    // subfolder.
                    tmpParentPath = NativeAppDir;
                }
                // The library directory prefix is replaced with the target root: with library
                // "C:\L" and native "C:\N", "C:\L\AppCode\a.js" maps to "C:\N\L\AppCode\a.js",
                // while "C:\L\Assets\x.png" maps to "C:\N\Assets\x.png".
                FileInfo destinationFile = new FileInfo(originalFileLocation.Replace(LordevelAppDir, tmpParentPath));

                if (!folderPath.EndsWith("References") && !folderPath.EndsWith("FFIRefs"))
                {
                    // An asset that the native app already has is left alone, so the native copy
                    // wins and no item is added.
                    if (folderPath.EndsWith("Assets") && destinationFile.Exists)
                    {
                        return;
                    }
                    // The Link path decides where the item appears in the project and output:
                    // "L\AppCode\a.js" for library files, "Assets\x.png" for assets.
                    string relativePath = (!folderPath.EndsWith("Assets") ? LordevelAppName + Path.DirectorySeparatorChar : "") +
                                          originalFileLocation.Substring(LordevelAppDir.Length + 1);

                    // Include points at the original file in the library directory, so these files
                    // are not copied; they are built from where they are.
                    string strAppend = "<Content Include=\"" + EscapeForCsproj(originalFileLocation) + "\">";
                    strAppend += Environment.NewLine + "<Link>" + EscapeForCsproj(relativePath) + "</Link>";
                    strAppend += Environment.NewLine + "<CopyToOutputDirectory>Always</CopyToOutputDirectory></Content>";
                    if (folderPath.EndsWith("FFICode") && destinationFile.FullName.EndsWith(".cs"))
                    {
                        // C# files under FFICode are compiled into the native app instead of being
                        // copied as content.
                        strAppend = strAppend.Replace("<Content", "<Compile").Replace("Content>", "Compile>");
                    }
                    fileReferences.AppendLine(strAppend);
                }
                else
                {
                    // References and FFIRefs files are physically copied, but only when the target
                    // does not exist yet, so existing copies are not refreshed.
                    if (!destinationFile.Exists)
                    {
                        Directory.CreateDirectory(destinationFile.DirectoryName);
                        originalFile.CopyTo(destinationFile.FullName, true);
                    }
                }
            });

        }

    }
}
