using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using mshtml;
using GalroNex.Common;

namespace GalroNex.Designer
{
	public partial class Designer
	{
		// The script's file, null until it is saved or opened
		private string scriptFileName = null;
		// The navigation recorded in Record mode, which leads to the page being mapped
		private RecordedPath recordedPath = new RecordedPath();
		// The legs of the recorded path being replayed when a script is opened
		private RecordedPathLeg[] playLegs;
		private int playLeg;
		// The variant shown
		private int currentVariant = 0;
		private bool _preparingNavigation = false;

		/// <summary>
		/// Set by the tree before it clicks a next-page link: that navigation is let through, and the
		/// page it loads is taken as the next page of the script.
		/// </summary>
		public bool preparingNavigation
		{
			get { return _preparingNavigation; }
			set { _preparingNavigation = value; ignoreRecordingBeforeNavigate = value; }
		}

		private void btnGo_Click(object sender, System.EventArgs e)
		{
			NavigateWithModel(txtURL.Text);
		}

		private void axWebBrowser_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
		{
			WaitCursor(false);
			documentObject = (IHTMLDocument2)axWebBrowser.Document;
			// Mouse-downs in the page go to DefaultMethod
			documentObject.onmousedown = this;
			txtURL.Text = documentObject.url;

			if (currentMode == MODE_DESIGNING_PLAY)
				PlayNextLeg();
			else if (currentMode == MODE_DESIGNING)
			{
				if (groupObjects == null)
					CreateModel();
				else
				{
					bool withModel = navigatedWithModel || preparingNavigation;
					foreach (PageModel model in groupObjects)
					{
						model.pageNo = preparingNavigation ? model.pageNo + 1 : 0;
						model.queryUrl = documentObject.url;
					}
					treeView.onDocumentComplete(withModel);
					// The tree shows the first variant after realizing them all: back to the one shown.
					if (withModel)
						treeView.currentVariant = currentVariant;
					ShowValues();
				}
			}
			navigatedWithModel = false;
			_preparingNavigation = false;
		}

		/// <summary>
		/// Makes the script's model on the page shown.
		/// </summary>
		private void CreateModel()
		{
			if (documentObject == null)
				return;
			PageModel model = new PageModel();
			model.doc = documentObject;
			model.url = model.queryUrl = documentObject.url;
			model.clientName = txtURL.Text;
			model.recordedPath = recordedPath;
			groupObjects = new PageModel[] { model };
			treeView.models = groupObjects;
			// A frameset page shows its message once before the frame can be chosen
			flagContentMenu = documentObject.body.tagName == "FRAMESET";
			AdjustVariantLinks();
		}

		private void menuSelectFrame_Click(object sender, System.EventArgs e)
		{
			// The frame's page is loaded alone, and the model is made on it when it completes.
			IHTMLDocument2 frameDocument = (IHTMLDocument2)rmbHitElement.document;
			strFrameMapping = documentObject.url + ":" + frameDocument.url;
			recordedPath.AddLeg(frameDocument.url, null, null);
			groupObjects = null;
			groupObject = null;
			Navigate(frameDocument.url);
		}

		private void RecordNavigation(IHTMLDocument2 document, string URL, int Flags, string TargetFrameName, object PostData, string Headers)
		{
			// A frame loading with its page, with no click of the user's behind it, is no leg.
			if (document == null)
				return;
			IHTMLElement form = toRecHTMLElement;
			while (form != null && form.tagName != "FORM")
				form = form.parentElement;

			// A form submitted by the input clicked just before is replayed by filling the form
			// and clicking that input again; any other navigation by its URL.
			if (form != null && toRecHTMLElement.tagName == "INPUT" && (DateTime.Now - toRecHTMLElementTime).TotalSeconds < 5)
			{
				ArrayList names = new ArrayList();
				ArrayList values = new ArrayList();
				CollectInputs(form, names, values);
				recordedPath.AddLeg((string[])names.ToArray(typeof(string)), (string[])values.ToArray(typeof(string)),
					(string)toRecHTMLElement.getAttribute("name"), toRecHTMLElement.outerHTML);
			}
			else
				recordedPath.AddLeg(URL, Headers, PostData as byte[]);
			toRecHTMLElement = null;
		}

		private static void CollectInputs(IHTMLElement element, ArrayList names, ArrayList values)
		{
			foreach (IHTMLElement child in (IHTMLElementCollection)element.children)
			{
				string name = (string)child.getAttribute("name");
				string type = ((string)child.getAttribute("type") ?? "").ToLower();
				// A checkbox or radio counts only when checked, with its value.
				if ((child.tagName == "INPUT" || child.tagName == "SELECT" || child.tagName == "TEXTAREA") && !string.IsNullOrEmpty(name)
					&& type != "submit" && type != "image" && type != "button" && type != "reset"
					&& (type != "checkbox" && type != "radio" || (bool)child.getAttribute("checked")))
				{
					names.Add(name);
					values.Add((string)child.getAttribute("value"));
				}
				CollectInputs(child, names, values);
			}
		}

		private void NewScript(bool browse)
		{
			groupObjects = null;
			groupObject = null;
			scriptFileName = null;
			strFrameMapping = null;
			recordedPath = new RecordedPath();
			treeView.models = null;
			treeView.NewScript();
			panelFields.Clear();
			filterGrid.Fields = null;
			filterGrid.Init();
			linkBox.Visible = false;

			// Clear out the browser
			ignoreRecordingBeforeNavigate = true;
			object o = null;
			axWebBrowser.Navigate("about:blank", ref o, ref o, ref o, ref o);

			if (browse)
				SwitchMode(MODE_BROWSE);
		}

		private void OpenFile(string fileName, bool navigate)
		{
			PageModel[] models;
			try
			{
				models = XMLSerialize.readXML(fileName);
			}
			catch (Exception)
			{
				MessageBox.Show("Cannot open script " + fileName, "Open Script", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			NewScript(false);
			scriptFileName = fileName;
			groupObjects = models;
			recordedPath = models[0].recordedPath;
			maxPages.Value = Math.Max(maxPages.Minimum, Math.Min(maxPages.Maximum, models[0].maxPages));

			FilterDataSet filter = new FilterDataSet();
			string filterFile = Path.ChangeExtension(fileName, ".xml");
			if (File.Exists(filterFile))
				filter.ReadXml(filterFile);
			filterGrid.Init(filter, null);
			radioButton1.Checked = filterGrid.Operator == "AND";
			radioButton2.Checked = !radioButton1.Checked;

			if (!navigate)
				return;
			// Replay the recorded path; a script without one opens its page.
			playLegs = recordedPath.GetLegs();
			if (playLegs.Length == 0)
			{
				RecordedPathLeg leg = new RecordedPathLeg();
				leg.url = models[0].url;
				playLegs = new RecordedPathLeg[] { leg };
			}
			playLeg = 0;
			currentMode = MODE_DESIGNING_PLAY;
			PlayNextLeg();
		}

		/// <summary>
		/// Replays the next leg of the recorded path. URL legs navigate with their headers and post
		/// data; form legs fill the inputs by name and click the submit. After the last page, every
		/// variant is realized into the tree in design mode.
		/// </summary>
		private void PlayNextLeg()
		{
			if (playLeg < playLegs.Length)
			{
				RecordedPathLeg leg = playLegs[playLeg++];
				if (leg.url != null)
				{
					object flags = null, target = null, postData = leg.postData, headers = leg.headers;
					ignoreRecordingBeforeNavigate = true;
					axWebBrowser.Navigate(leg.url, ref flags, ref target, ref postData, ref headers);
					return;
				}
				IHTMLElement submit = null;
				foreach (IHTMLElement el in documentObject.all)
				{
					string name = (string)el.getAttribute("name");
					int i = leg.inptNames == null ? -1 : Array.IndexOf(leg.inptNames, name);
					string type = ((string)el.getAttribute("type") ?? "").ToLower();
					if (type == "checkbox" || type == "radio")
					{
						// Checked when its name was recorded with its value.
						bool chosen = false;
						for (int k = 0; k < leg.inptNames.Length; k++)
							chosen |= leg.inptNames[k] == name && leg.inptValues[k] == (string)el.getAttribute("value");
						el.setAttribute("checked", chosen);
					}
					else if (i >= 0 && el.tagName != "FORM")
						el.setAttribute("value", leg.inptValues[i]);
					if (el.tagName == "INPUT" && (leg.submitName != null ? leg.submitName == name : el.outerHTML == leg.submitHtml))
						submit = el;
				}
				if (submit != null)
				{
					submit.click();
					return;
				}
				MessageBox.Show("The recorded path cannot be replayed: the form's submit is not on the page.", "Open Script", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			SwitchMode(MODE_DESIGNING);
			treeView.models = groupObjects;
			treeView.onDocumentComplete(true);
			AdjustVariantLinks();
			treeView.scriptChanged = false;
		}

		private void menuSave_Click(object sender, System.EventArgs e)
		{
			if (!documentLoaded())
				return;
			if (!filterGrid.Validate())
				return;
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Title = "Save Script";
			dialog.InitialDirectory = Constants.SCRIPT_FOLDER;
			dialog.Filter = "Script (*.map)|*.map";
			dialog.FileName = scriptFileName == null ? "" : Path.GetFileNameWithoutExtension(scriptFileName);
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;
			// Scripts are kept in the script folder, whatever folder the dialog showed.
			string fileName = Path.Combine(Constants.SCRIPT_FOLDER, Path.GetFileNameWithoutExtension(dialog.FileName) + ".map");
			foreach (PageModel model in groupObjects)
			{
				model.maxPages = (int)maxPages.Value;
				model.recordedPath = recordedPath;
			}
			XMLSerialize.writeXML(groupObjects, fileName);
			filterGrid.Save(Path.ChangeExtension(fileName, ".xml"));
			scriptFileName = fileName;
			treeView.scriptChanged = false;
		}

		internal void AddVariant()
		{
			if (groupObjects == null)
				return;
			if (groupObjects.Length >= variantLinks.Length)
			{
				MessageBox.Show("A script can have at most " + variantLinks.Length + " variants.", "Add Variant", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// A new variant starts as a copy of the first one, which sets the shape that all
			// variants share; its fields are then set on this variant's page.
			string copy = Path.GetTempFileName();
			XMLSerialize.writeXML(new PageModel[] { groupObjects[0] }, copy);
			PageModel variant = XMLSerialize.readXML(copy)[0];
			File.Delete(copy);
			variant.doc = documentObject;
			variant.queryUrl = documentObject.url;
			variant.Realize();

			PageModel[] models = new PageModel[groupObjects.Length + 1];
			groupObjects.CopyTo(models, 0);
			models[groupObjects.Length] = variant;
			groupObjects = models;
			treeView.models = groupObjects;
			treeView.scriptChanged = true;
			AdjustVariantLinks();
		}

		internal void RemoveVariant()
		{
			if (groupObjects == null || groupObjects.Length < 2)
				return;
			ArrayList models = new ArrayList(groupObjects);
			models.RemoveAt(currentVariant);
			groupObjects = (PageModel[])models.ToArray(typeof(PageModel));
			treeView.models = groupObjects;
			treeView.scriptChanged = true;
			AdjustVariantLinks();
		}

		private void VariantLinkClicked(int index)
		{
			currentVariant = index;
			groupObject = groupObjects[index];
			for (int i = 0; i < variantLinks.Length; i++)
				variantLinks[i].LinkColor = i == index ? System.Drawing.Color.Red : System.Drawing.Color.Blue;
			treeView.currentVariant = index;
			ShowValues();
		}

		/// <summary>
		/// The fields list shows the current values, and the filter has a row for each field.
		/// </summary>
		private void ShowValues()
		{
			if (groupObject == null)
				return;
			groupObject.Calculate();
			panelFields.PageModel = groupObject;
			ArrayList names = new ArrayList();
			foreach (PageElement element in groupObject.elements)
			{
				if (element.isGroup)
					foreach (PageElement field in element.groupElements)
						names.Add(element.name + "." + field.name + (element.isMultiple ? " - multiple" : ""));
				else
					names.Add(element.name + (element.isMultiple ? " - multiple" : ""));
			}
			filterGrid.Fields = (string[])names.ToArray(typeof(string));
		}

		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ShowValues();
		}

		private void radioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			filterGrid.Operator = radioButton1.Checked ? "AND" : "OR";
		}
	}
}
