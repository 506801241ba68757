/*
 * Writes a list of attachments into a temporary directory. An entry whose name starts with local:
 * is copied from the application's startup directory. Any other entry has its base64 content
 * decoded and written out. Only a bare file name ever reaches tempDir, so two entries with the
 * same name end up holding the later entry's bytes.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace calraTia
{
    /// <summary>
    /// Přidané soubory.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposable")]
    class AddedFiles
    {
        /// <summary>
        /// Zapíše soubory do dočasného adresáře.
        /// </summary>
        /// <param name="addFiles">Sobory.</param>
        /// <param name="tempDir">Dočasný adresář.</param>
        public void Save(
                AddFiles addFiles,
                string   tempDir)
        {
            // adresář CLS souborů
            string localPrefix = @"local:";
            string localDir    = Application.StartupPath;

            // A null list or a null Files collection writes nothing and raises no error.
            if (addFiles != null && addFiles.Files != null)
            {
                foreach (AddFile af in addFiles.Files)
                {
                    string name = af.FullName;
                    if (String.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    // VseobecnaAgendaApp.cls nebo CEV.cls
                    if (name.ToLower().StartsWith(localPrefix))
                    {
                        // The prefix match ignores case, so LOCAL:CEV.cls also qualifies. A bare
                        // local: leaves an empty name, which is skipped.
                        name = name.Substring(localPrefix.Length);
                        if (name == "")
                        {
                            continue;
                        }
                        
                        // The trailing separator stops a sibling folder such as C:\App2 from
                        // passing a plain prefix test against C:\App.
                        string localRoot  = Path.GetFullPath(localDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                        // GetFullPath collapses .. segments, so local:..\x.cls resolves outside
                        // the root and is skipped by the check below.
                        string sourcePath = Path.GetFullPath(localDir+@"\"+name);
                        if (!sourcePath.StartsWith(localRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        FileInfo fiSource = new FileInfo(sourcePath);
                        string   localName;
                        // OZNAM.xls
                        localName = Path.GetFileName(name);
                        // A missing source file is skipped silently. An existing target is
                        // overwritten, and local:sub\OZNAM.xls lands as tempDir\OZNAM.xls.
                        if (fiSource.Exists)
                        {
                            // nakopci CLS file
                            fiSource.CopyTo(tempDir+@"\"+localName, true);
                        }
                    }
                    else
                    {
                        // Separators are removed rather than split on, so a/b.txt is written as
                        // ab.txt.
                        name = name.Replace(@"\", "").Replace(@"/", ""); // bezpečnost - pouze jméno souboru; cesta není přípustná
                        if (name == "")
                        {
                            continue;
                        }
                        // vložit přílohu
                        using (FileStream fsNew = new FileStream(tempDir+@"\"+name, FileMode.Create, FileAccess.Write))
                        {
                            BinaryWriter bwNew = new BinaryWriter(fsNew);
                            // Content must be valid base64. Otherwise the exception leaves earlier
                            // files in place and the remaining entries unwritten.
                            bwNew.Write(Convert.FromBase64String(af.Content));
                            bwNew.Close();
                            fsNew.Close();
                        }
                    }
                }
            }
        }
    }
}
