/*
 * A small WinForms window that keeps an ordered list of sound file names for one sound entity
 * file. The constructor loads the entity named in args and then appends path. AppendMainSound adds
 * later names from any thread. Save writes the whole list back as SoundEntity/Main/Sound elements,
 * and asks for a file only when none was given.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace SoundEditor
{
    /// <summary>
    /// Lists the main sounds of one sound entity (.snt) and saves them back to it.
    /// </summary>
    public class SoundHelperForm : Form
    {
        /// <summary>
        /// Empty until args names an entity or the save dialog picks one.
        /// </summary>
        private string msFile = "";
        private ListBox mpMainSounds = null;
        private Button mpBtnSave = null;

        public SoundHelperForm(string[] args, string path)
        {
            Text = "Sound Entity Helper";
            Width = 400;
            Height = 300;

            mpMainSounds = new ListBox();
            mpMainSounds.Dock = DockStyle.Fill;
            mpBtnSave = new Button();
            mpBtnSave.Text = "Save";
            mpBtnSave.Dock = DockStyle.Bottom;
            mpBtnSave.Click += mpBtnSave_Click;
            // The button, added last, is docked first, so the list fills the space left above it.
            Controls.Add(mpMainSounds);
            Controls.Add(mpBtnSave);

            // args[0] is the entity to open; a file that does not exist yet starts empty.
            if (args.Length > 0)
            {
                msFile = args[0];
                if (File.Exists(msFile))
                    LoadEntity(msFile);
            }
            if (!string.IsNullOrEmpty(path))
                AppendMainSound(path);
        }

        /// <summary>
        /// Called from the pipe's thread too, so the change is handed to the window's thread.
        /// </summary>
        public void AppendMainSound(string asFile)
        {
            if (InvokeRequired)
            {
                // BeginInvoke returns before the item is added, so callers on other threads see
                // the change only later.
                BeginInvoke(new Action<string>(AppendMainSound), asFile);
                return;
            }
            // Only the file name is kept, without its folder.
            mpMainSounds.Items.Add(Path.GetFileName(asFile));
        }

        private static string GetAttributeValue(XmlNode apNode, string asName, string asDefault)
        {
            if (apNode.Attributes[asName] == null) return asDefault;
            return apNode.Attributes[asName].Value;
        }

        private static XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            XmlAttribute lpAtt = apDoc.CreateAttribute(asName);
            lpAtt.Value = asContent;
            return lpAtt;
        }

        /// <summary>
        /// Names are listed as written in the file, folder included; a Sound element without File
        /// lists an empty name.
        /// </summary>
        private void LoadEntity(string asFile)
        {
            XmlDocument lpDoc = new XmlDocument();
            lpDoc.XmlResolver = null;
            lpDoc.Load(asFile);
            foreach (XmlNode lpNode in lpDoc.DocumentElement.ChildNodes)
            {
                if (lpNode.Name != "Main") continue;
                foreach (XmlNode lpSound in lpNode.ChildNodes)
                    if (lpSound is XmlElement)
                        mpMainSounds.Items.Add(GetAttributeValue(lpSound, "File", ""));
            }
        }

        /// <summary>
        /// Builds a new document from the list alone and overwrites asFile, so anything else the
        /// file held is not kept.
        /// </summary>
        private void SaveEntity(string asFile)
        {
            XmlDocument lpDoc = new XmlDocument();
            XmlElement lpRoot = lpDoc.CreateElement("SoundEntity");
            lpDoc.AppendChild(lpRoot);
            XmlElement lpMain = lpDoc.CreateElement("Main");
            lpRoot.AppendChild(lpMain);
            foreach (object lpItem in mpMainSounds.Items)
            {
                XmlElement lpSound = lpDoc.CreateElement("Sound");
                lpSound.Attributes.Append(CreateAttribute(lpDoc, "File", lpItem.ToString()));
                lpMain.AppendChild(lpSound);
            }
            lpDoc.Save(asFile);
        }

        private void mpBtnSave_Click(object sender, EventArgs e)
        {
            // With no entity opened, ask where to write one.
            if (string.IsNullOrEmpty(msFile))
            {
                SaveFileDialog lpDialog = new SaveFileDialog();
                lpDialog.Filter = "Sound Entity Files|*.snt";
                // A cancelled dialog leaves msFile empty, so the next click asks again.
                if (lpDialog.ShowDialog() != DialogResult.OK) return;
                msFile = lpDialog.FileName;
            }
            SaveEntity(msFile);
        }
    }
}
