/*
 * Registers the .pdf extension in HKEY_CLASSES_ROOT so that such files open with the PDF editor
 * executable in this program's own directory. Main builds the extension, executable path, ProgID,
 * icon path and type name, then asks CheckReg whether the current registration already matches. It
 * calls SaveReg only when CheckReg reports a mismatch. SaveReg maps the extension to the ProgID,
 * fills in the ProgID's description, icon, default verb and quoted open command, then calls
 * SHChangeNotify. DelReg blanks those same default values, and SetFileOpenApp instead recreates
 * the extension key under a "<ext>file" type key.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PDFFileAssociation
{
    class Program
    {
        /// <summary>
        /// Shell notification import; callers here pass the event id shown, zero flags and no item
        /// pointers.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        static int Main(string[] args)
        {
            // Each setting is a one-element array and only index 0 is read.
            string[] FileSuffixName = { ".pdf" };
            // The file name is appended directly, so this relies on BaseDirectory ending with a
            // path separator.
            string FilePath = AppDomain.CurrentDomain.BaseDirectory + "PDFEditor.WPF.exe";
            string[] ProgID = { "PDFEditor.pdf" };
            string[] FileIconPath = { AppDomain.CurrentDomain.BaseDirectory + "pdfAssociation.ico" };
            string[] FileTypeName = { "PDF文件" };
            
            // CheckReg is true only if the extension's default value equals the ProgID and the
            // open command matches exactly, so any other registered handler leads to a rewrite.
            if (!CheckReg(FileSuffixName[0], FilePath, ProgID[0]))
            {
                SaveReg(FileSuffixName[0], FilePath, ProgID[0], FileIconPath[0], FileTypeName[0]);
            }
            // Returns 1 whether or not the registry was written.
            return 1;
        }

        // 把文件类型与应用程序关联
        // fileExtension：文件类型扩展名，如：.doc
        // appPath：应用程序路径，如：C:\Program Files\Microsoft Office\Office\WORD.EXE
        // fileIconPath：文件类型图标路径，如：C:\Program Files\Microsoft Office\Office\WORD.EXE,0   此处0表示取exe中的第一个图标
        public static void SetFileOpenApp(string fileExtension, string appPath, string fileIconPath)
        {
            // If the extension key exists, it is removed with all its subkeys; the false argument
            // means no exception is raised when the key is absent.
            RegistryKey subKey = Registry.ClassesRoot.OpenSubKey(fileExtension);  

            // 如果该项已存在, 则先删除
            if (subKey != null) 
                Registry.ClassesRoot.DeleteSubKeyTree(fileExtension, false);
            subKey = Registry.ClassesRoot.CreateSubKey(fileExtension);
            using (subKey)
            {
                // Drops the leading dot, so ".pdf" becomes "pdffile"; an empty extension would
                // make Substring throw.
                var filetype = fileExtension.Substring(1) + "file";
                subKey.SetValue(null, filetype, RegistryValueKind.String);
                using (RegistryKey newkeytypef = Registry.ClassesRoot.CreateSubKey(filetype))
                {
                    using (RegistryKey newkeytypeficon = newkeytypef.CreateSubKey(@"DefaultIcon"))
                    {
                        newkeytypeficon.SetValue(null, fileIconPath);
                    }

                    using (RegistryKey newkeytypefshell = newkeytypef.CreateSubKey(@"shell"))
                    {
                        using (RegistryKey newkeytypefshellopen = newkeytypefshell.CreateSubKey(@"open"))
                        {
                            using (RegistryKey newkeytypefshellopencommand = newkeytypefshellopen.CreateSubKey(@"command"))
                            {
                                // Stores the command as the path followed by a quoted "%1", for
                                // example C:\x\a.exe "%1".
                                newkeytypefshellopencommand.SetValue(null, appPath + " \"%1\"");
                            }
                        }
                    }
                }
            }
        }

        // 保存文件关联
        public static void SaveReg(string FileSuffixName, string FilePath, string ProgID, string FileIconPath, string FileTypeName)
        {
            string RegPath = null;

            // 关联命令外面加引号,否则打开带空格的文件就无法和该exe关联
            FilePath = "\"" + FilePath + "\" \"%1\"";
            // Opens the root of HKEY_CLASSES_ROOT writable, because every later key is created
            // relative to it.
            RegistryKey Reg = Registry.ClassesRoot.OpenSubKey("", true);

            RegistryKey R = Reg.OpenSubKey(ProgID, true);

            // 设置关联扩展名
            Reg.CreateSubKey(FileSuffixName);
            R = Reg.OpenSubKey(FileSuffixName, true);
            // An empty value name sets the key's default value, which here maps the extension to
            // the ProgID.
            R.SetValue("", ProgID);

            // 设置文件描述
            Reg.CreateSubKey(ProgID);
            R = Reg.OpenSubKey(ProgID, true);
            R.SetValue("", FileTypeName);

            // 设置文件的图标
            RegPath = ProgID + "\\DefaultIcon";
            Reg.CreateSubKey(RegPath);
            R = Reg.OpenSubKey(RegPath, true);
            R.SetValue("", FileIconPath);

            // 设置文件右键
            RegPath = ProgID + "\\shell";
            Reg.CreateSubKey(RegPath);
            R = Reg.OpenSubKey(RegPath, true);
            // Makes "open" the default verb for the ProgID.
            R.SetValue("", "open");

            // 设置打开文件的方式
            RegPath = ProgID + "\\shell\\open\\command";
            Reg.CreateSubKey(RegPath);
            R = Reg.OpenSubKey(RegPath, true);
            // For example "D:\App\PDFEditor.WPF.exe" "%1"; the quotes keep paths with spaces in
            // one argument.
            R.SetValue("", FilePath);
            // Tells the shell the registry changed so Explorer can pick up the new association.
            SHChangeNotify(0x8000000, 0, IntPtr.Zero, IntPtr.Zero);
        }

        // 删除文件关联
        public static void DelReg(string FileSuffixName, string FilePath, string ProgID, string FileIconPath, string FileTypeName)
        {
            string RegPath = null;
            // Keys are created first so OpenSubKey cannot return null; the keys are kept and only
            // their default values are set to empty strings.
            RegistryKey Reg = Registry.ClassesRoot.OpenSubKey("", true);
            RegistryKey R = Reg.OpenSubKey(ProgID);
            Reg.CreateSubKey(FileSuffixName);
            R = Reg.OpenSubKey(FileSuffixName, true);
            R.SetValue("", "");

            Reg.CreateSubKey(ProgID);
            R = Reg.OpenSubKey(ProgID, true);
            R.SetValue("", "");

            RegPath = ProgID + "\\DefaultIcon";
            Reg.CreateSubKey(RegPath);
            R = Reg.OpenSubKey(RegPath, true);
            R.SetValue("", "");

            // 设置文件右键
            RegPath = ProgID + "\\shell";
            Reg.CreateSubKey(RegPath);
            R = Reg.OpenSubKey(RegPath, true);
            R.SetValue("", "");

            // 设置打开文件的方式
            RegPath = ProgID + "\\shell\\open\\command";
            Reg.CreateSubKey(RegPath);
            R = Reg.OpenSubKey(RegPath, true);
            R.SetValue("", "");
            SHChangeNotify(0x8000000, 0, IntPtr.Zero, IntPtr.Zero);
        }

        // 检查程序默认是否为pdf编辑器
        public static bool CheckReg(string FileSuffixName, string FilePath, string ProgID)
        {
            bool Result = false;
            string TempString = null;
            // Quoted exactly as in SaveReg, because the comparison below is exact and
            // case-sensitive.
            FilePath = "\"" + FilePath + "\" \"%1\"";
            RegistryKey Reg = Registry.ClassesRoot.OpenSubKey("", true);
            // Opened read-only; the result is null when the extension is not registered.
            RegistryKey R = Reg.OpenSubKey(FileSuffixName);
            if (R != null)
            {
                // GetValue returns null when the key has no default value, which counts as not
                // associated.
                if (R.GetValue("") != null)
                {
                    TempString = R.GetValue("").ToString();
                    if (TempString == ProgID)
                    {
                        // Closes the extension key before R is reused for the command key.
                        R.Close();
                        R = Reg.OpenSubKey(ProgID + "\\shell\\open\\command");
                        if (R != null)
                        {
                            if (R.GetValue("") != null)
                            {
                                TempString = R.GetValue("").ToString();
                                if (TempString == FilePath)
                                {
                                    Result = true;
                                }
                            }
                        }
                    }
                }
            }
            // R may be null here when the extension key or the command key is missing.
            R?.Close();
            Reg.Close();
            return Result;
        }
    }
}
