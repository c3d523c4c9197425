/*
 * Moves scripts between the script folder and a single .eows bundle file. Export asks for a script
 * through DlgOpen and for a target path, then ExportEncode gathers every file in
 * Constants.SCRIPT_FOLDER that shares the script's base name and writes each one as a Base64
 * Script element. Import reads such a bundle and writes each entry back into the script folder, so
 * both sides must agree on the element name, the Name attribute and the encoding.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text;
using GalroNex.Common;

namespace GalroNex.Designer
{
	/// <summary>
	/// Summary description for ExportImport.
	/// </summary>
	public class ExportImport
	{
		public ExportImport()
		{
		}

        /// <summary>
        /// Returns false when either dialog is cancelled or when an error message is shown. It
        /// returns true once ExportEncode finishes, whatever ExportEncode itself returns.
        /// </summary>
        static public bool Export()
        {
            System.Windows.Forms.SaveFileDialog saveDlg;
            DlgOpen dlgOpen;
            try
            {
				dlgOpen = new DlgOpen();
                if(dlgOpen.ShowDialog()==DialogResult.OK)
                {
					saveDlg = new System.Windows.Forms.SaveFileDialog();
					saveDlg.Filter = "Script file (*.eows) | *.eows"; 
					if(saveDlg.ShowDialog()==DialogResult.OK)
					{
						ExportEncode(dlgOpen.ScriptName, saveDlg.FileName);
						return true;
					}
                   return false;
                }
				else return false;
            }
            catch(Exception)
            {
				MessageBox.Show("Error. Cannot export script", "Script Export");
            }
            return false;
        }

        /// <summary>
        /// Writes every Script entry of the chosen bundle and replaces files of the same name. An
        /// entry that fails stops the loop, so entries written before it stay written, and the
        /// method returns false after showing the message.
        /// </summary>
        static public bool Import()
        {
            OpenFileDialog importDlg;
			XmlDocument doc;
			XmlNodeList scripts;
			string fileName;
			System.IO.StreamWriter sw;
            try
            {
               importDlg = new System.Windows.Forms.OpenFileDialog();
               importDlg.Filter = "Script file (*.eows) | *.eows"; 
               if(importDlg.ShowDialog()==DialogResult.OK)
               {
				doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(importDlg.FileName);
				scripts=doc.GetElementsByTagName("Script");
				foreach(XmlNode xml in scripts)
				{
					fileName = xml.Attributes["Name"].Value;
					if(fileName!=null)
					{
						// Only the file-name part of the Name attribute is kept, so every entry is
						// written directly into the script folder.
						fileName = Path.GetFileName(fileName);
						// The element text is Base64 of UTF-8 bytes, the reverse of the encoding
						// in ExportEncode. It is decoded before the file is opened, so a bad
						// entry leaves the script of that name as it was.
						string text = Encoding.UTF8.GetString(System.Convert.FromBase64String(xml.InnerText));
						// Files ending in map go through Crypto.GetWriter, which matches the
						// Crypto.GetReader that ExportEncode uses for them.
						if(fileName.EndsWith("map"))
						{
							sw = Crypto.GetWriter(Constants.SCRIPT_FOLDER+"\\"+fileName);
						}
						else
						{							
							sw = new StreamWriter(Constants.SCRIPT_FOLDER+"\\"+fileName);
						}
						sw.Write(text);
						sw.Close();
					}
				}
				return true;
               }
            }
            catch(Exception)
            {
				MessageBox.Show("Error. Cannot import script", "Script Import");
            }
            return false;
        }

		static private bool ExportEncode(string scriptName, string fileName)
		{
			// For script "Weather.xml" the pattern is "Weather.*", so every file with that base
			// name goes into one bundle. When nothing matches, no output file is created and false
			// is returned.
			string [] files =	Directory.GetFiles(Constants.SCRIPT_FOLDER, Path.GetFileNameWithoutExtension(scriptName)+".*");
			if(files.Length>0)
			{
				XmlTextWriter xmlWriter = new XmlTextWriter(new StreamWriter(fileName));
				xmlWriter.Formatting = System.Xml.Formatting.Indented;
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("Scripts");
				StreamReader sr;
				string item;
				try
				{
					foreach(string file in files)
					{
						if(file.EndsWith("map"))
						{
							sr = Crypto.GetReader(file);
						}
						else
						{
							sr= new StreamReader(file);						
						}
						item = sr.ReadToEnd();
						sr.Close();
						xmlWriter.WriteStartElement("Script");
						xmlWriter.WriteAttributeString("Name", Path.GetFileName(file));
						xmlWriter.WriteCData(System.Convert.ToBase64String(Encoding.UTF8.GetBytes(item)));
						xmlWriter.WriteEndElement();
					}
				}
				catch(Exception)
				{
					// A script that cannot be read leaves no part-written bundle behind.
					xmlWriter.Close();
					File.Delete(fileName);
					throw;
				}
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
				xmlWriter.Close();
				return true;
			}
			return false;
		}
	}
}
