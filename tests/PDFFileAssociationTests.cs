/*
 * Runs the association program's entry point and its registry helpers, and checks the default
 * values under .pdf, the ProgId and pdffile. The constructor deletes those keys before each test
 * and Dispose deletes them again, so neither leftovers nor test results carry over. Dispose also
 * restores the working folder before deleting the temporary one.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PDFFileAssociation;
using Xunit;

namespace Tests
{
    // Works on HKEY_CLASSES_ROOT (Mono's own registry here); each test removes the keys it made.
    // Main runs in a temporary working folder, and the program's own folder is where the editor is.
    public class PDFFileAssociationTests : IDisposable
    {
        const string Extension = ".pdf";
        const string ProgId = "PDFEditor.pdf";
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly string startFolder = Environment.CurrentDirectory;
        static readonly string Editor = AppDomain.CurrentDomain.BaseDirectory + "PDFEditor.WPF.exe";

        public PDFFileAssociationTests() => RemoveAssociation();

        public void Dispose()
        {
            Environment.CurrentDirectory = startFolder;
            // The folder is deleted without recursion, which throws if Main left any file in its
            // working folder.
            Directory.Delete(folder);
            RemoveAssociation();
        }

        static void RemoveAssociation()
        {
            // With false, DeleteSubKeyTree does not throw when the key is missing.
            Registry.ClassesRoot.DeleteSubKeyTree(Extension, false);
            Registry.ClassesRoot.DeleteSubKeyTree(ProgId, false);
            Registry.ClassesRoot.DeleteSubKeyTree("pdffile", false);
        }

        /// <summary>
        /// Reads a key's default value, or gives null when the key does not exist.
        /// </summary>
        static object Value(string key) => Registry.ClassesRoot.OpenSubKey(key)?.GetValue("");

        int RunMainInFolder()
        {
            Environment.CurrentDirectory = folder;
            // Main is called with empty arguments, and its return value is cast to int.
            return (int)typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        [Fact]
        public void FirstRunAssociatesPdfWithTheEditorInTheProgramsFolderWhateverTheWorkingFolder()
        {
            Assert.Equal(1, RunMainInFolder());

            Assert.Equal(ProgId, Value(Extension));
            Assert.Equal("PDF文件", Value(ProgId));
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "pdfAssociation.ico", Value(ProgId + "\\DefaultIcon"));
            Assert.Equal("open", Value(ProgId + "\\shell"));
            // Both the editor path and %1 are quoted, so paths that contain spaces stay single
            // arguments.
            Assert.Equal("\"" + Editor + "\" \"%1\"", Value(ProgId + "\\shell\\open\\command"));
            Assert.True(Program.CheckReg(Extension, Editor, ProgId));
        }

        [Fact]
        public void AnAssociationInPlaceIsKeptAndOneForAnotherProgramIsRewritten()
        {
            // The association already points at this editor, so Main leaves it alone and the
            // "kept" description stays.
            Program.SaveReg(Extension, Editor, ProgId, "kept.ico", "kept");

            RunMainInFolder();
            Assert.Equal("kept", Value(ProgId));

            // Pointing the same ProgId at another program makes CheckReg fail, and the next run
            // writes the editor's values again.
            Program.SaveReg(Extension, "other.exe", ProgId, "kept.ico", "kept");
            Assert.False(Program.CheckReg(Extension, Editor, ProgId));

            RunMainInFolder();
            Assert.Equal("PDF文件", Value(ProgId));
            Assert.True(Program.CheckReg(Extension, Editor, ProgId));
        }

        [Fact]
        public void DelRegClearsTheAssociationAndSetFileOpenAppSetsPdfFile()
        {
            Program.SaveReg(Extension, "editor.exe", ProgId, "a.ico", "PDF");

            Program.DelReg(Extension, "editor.exe", ProgId, "a.ico", "PDF");
            Assert.False(Program.CheckReg(Extension, "editor.exe", ProgId));
            // DelReg leaves the .pdf key in place, with an empty default value.
            Assert.Equal("", Value(Extension));

            Program.SetFileOpenApp(Extension, "editor.exe", "a.ico");
            Assert.Equal("pdffile", Value(Extension));
            Assert.Equal("a.ico", Value("pdffile\\DefaultIcon"));
            // SetFileOpenApp writes the executable without quotes, unlike the command that Main
            // writes.
            Assert.Equal("editor.exe \"%1\"", Value("pdffile\\shell\\open\\command"));
        }
    }
}
