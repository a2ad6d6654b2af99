/*
 * Shows one group of settings in a property grid and stores the edited object in the database. The
 * constructor fills the grid from an XML file through LoadSettingsFile and DeserializeObject. OK
 * serializes the grid's object back to XML bytes and passes them to
 * NoahBSIntegServerDblayer.PutPreference. _ConfigType picks the settings class in both directions,
 * so GetSerializer and GetSerializerDeserialized must list the same cases. IsDirty is set by grid
 * edits and by the static WSServerToolCollectionEditor event, and Cancel reads it before closing.
 */
#region Using Directive

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using NOAHBSIntegServerDBCore;
using System.Reflection;

#endregion


namespace NoahWSISetup
{
	public class NoahWSIPropertyForm : System.Windows.Forms.Form
	{
		#region Private Fields

		/// <summary>
		/// Picks the settings class and serializer, and its integer value is the key OK stores the
		/// bytes under.
		/// </summary>
		private ConfigurationType _ConfigType;
		private string _SettingsFileName;
		private System.Windows.Forms.Button bntCancel;
		private System.Windows.Forms.Button bntOk;
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private IContainer components;

		#endregion

		#region Public Constructors

		/// <summary>
		/// The file is read during construction, so a missing or unreadable file throws out of the
		/// constructor, for example FileNotFoundException from FileStream. A null or empty name
		/// leaves the grid empty.
		/// </summary>
		public NoahWSIPropertyForm(string settingsFileName, ConfigurationType configType)
		{
			if (log4net.l.log.IsDebugEnabled)
			{
				log4net.l.log.DebugFormat("Enter: {0}", MethodInfo.GetCurrentMethod().Name);
			}

			InitializeComponent();

			//Event Handler to update the IsDirty property to true  
			WSServerToolCollectionEditor.WSServerToolPropertyValueChanged += WSServerToolCollectionEditor_WSServerToolPropertyValueChanged;

			_SettingsFileName = settingsFileName;
			_ConfigType = configType;

			LoadSettingsFile(_SettingsFileName);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Set to true by any grid edit or collection-editor change and never reset here; only
		/// Cancel reads it.
		/// </summary>
		public bool IsDirty { get; set; }

		#endregion

		#region Private Event Handlers

		/// <summary>
		/// Cancel sets no DialogResult of its own, so Close on this modal dialog makes ShowDialog
		/// return Cancel, which the setup form treats as a skipped step.
		/// </summary>
		private void bntCancel_Click(object sender, EventArgs e)
		{
			if (IsDirty)
			{
				// Choosing Cancel here keeps the dialog open with the edits; OK closes it and
				// drops them, because nothing has been written.
				if (MessageBox.Show(this, String.Format("You did not save {0} settings to the database continue?", _ConfigType), "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
				{
					return;
				}
			}

			Close();
		}

		/// <summary>
		/// The XML is built in memory and sent to the database, so _SettingsFileName keeps its old
		/// content. The button carries DialogResult.OK, so the dialog closes once this handler
		/// returns, also after the error message below.
		/// </summary>
		private void bntOk_Click(object sender, EventArgs e)
		{
			MemoryStream stream = null;
			try
			{
				if (log4net.l.log.IsDebugEnabled)
				{
					log4net.l.log.DebugFormat("Enter: {0}", MethodInfo.GetCurrentMethod().Name);
				}

				using (stream = new MemoryStream())
				{
					object obj = null;
					// If the grid holds an object of another class, the cast throws
					// InvalidCastException, which is caught below.
					XmlSerializer serializer = GetSerializer(ref obj);

					// The serializer is null for NoahServerRelatedSettings,
					// UndefinedConfigurationType and unknown values, so nothing is stored and no
					// message is shown.
					if (serializer != null)
					{
						serializer.Serialize(stream, obj);

						NoahBSIntegServerDblayer.PutPreference((int)_ConfigType, stream.ToArray());
					}
				}
			}
			catch (Exception ex)
			{
				log4net.l.log.ErrorFormat("NoahWSISetup.NoahWSIPropertyForm::bntOk_Click: {0}", ex);
				MessageBox.Show(this, String.Format("Exception thrown: {0} the settings are not saved", ex), "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			finally
			{
				if (log4net.l.log.IsDebugEnabled)
				{
					log4net.l.log.DebugFormat("Leave: {0}", MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Only the serializer is used here; obj stays null because the grid is still empty when
		/// the constructor calls this.
		/// </summary>
		private object DeserializeObject(string filename)
		{
			object obj = null;
			XmlSerializer serializer = GetSerializer(ref obj);

			// Closing the reader closes the file, also when the file does not deserialize.
			using (XmlTextReader reader = new XmlTextReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
			{
				// Stops the reader from fetching DTDs or other external resources that the XML
				// refers to.
				reader.XmlResolver = null;

				return GetSerializerDeserialized(serializer, reader);
			}
		}

		private System.Xml.Serialization.XmlSerializer GetSerializer(ref object obj)
		{
			XmlSerializer serializer = null;
			switch (_ConfigType)
			{
				case ConfigurationType.WSServerConfiguration:
					obj = (ConfigurationSettings)propertyGrid1.SelectedObject;
					serializer = new XmlSerializer(typeof(ConfigurationSettings));
					break;

				case ConfigurationType.WSServerImportRelatedSettings:
					obj = (ImportConfigurationSettings)propertyGrid1.SelectedObject;
					serializer = new XmlSerializer(typeof(ImportConfigurationSettings));
					break;

				case ConfigurationType.WSServerExportRelatedSettings:
					obj = (ExportConfigurationSettings)propertyGrid1.SelectedObject;
					serializer = new XmlSerializer(typeof(ExportConfigurationSettings));
					break;

				case ConfigurationType.NoahServerRelatedSettings:
				case ConfigurationType.UndefinedConfigurationType:
					break;

				case ConfigurationType.WSEmailConfiguration:
					obj = (EmailConfigurationSettings)this.propertyGrid1.SelectedObject;
					serializer = new XmlSerializer(typeof(EmailConfigurationSettings));
					break;

				case ConfigurationType.WSDBConfiguration:
					obj = (NoahWebIntrDbConfigurationSettings)propertyGrid1.SelectedObject;
					serializer = new XmlSerializer(typeof(NoahWebIntrDbConfigurationSettings));
					break;

				case ConfigurationType.PatientRecord:
					obj = (PatientRecordTransferSettings)propertyGrid1.SelectedObject;
					serializer = new XmlSerializer(typeof(PatientRecordTransferSettings));
					break;

				default:
					break;
			}

			return serializer;
		}

		/// <summary>
		/// For the two cases with no serializer, the switch breaks before Deserialize, so the null
		/// serializer is never used.
		/// </summary>
		private object GetSerializerDeserialized(XmlSerializer serializer, XmlReader reader)
		{
			switch (this._ConfigType)
			{
				case ConfigurationType.WSServerConfiguration:
					return serializer.Deserialize(reader) as ConfigurationSettings;

				case ConfigurationType.WSServerImportRelatedSettings:
					return serializer.Deserialize(reader) as ImportConfigurationSettings;

				case ConfigurationType.WSServerExportRelatedSettings:
					return serializer.Deserialize(reader) as ExportConfigurationSettings;

				case ConfigurationType.NoahServerRelatedSettings:
				case ConfigurationType.UndefinedConfigurationType:
					break;

				case ConfigurationType.WSEmailConfiguration:
					return serializer.Deserialize(reader) as EmailConfigurationSettings;

				case ConfigurationType.WSDBConfiguration:
					return serializer.Deserialize(reader) as NoahWebIntrDbConfigurationSettings;

				case ConfigurationType.PatientRecord:
					return serializer.Deserialize(reader) as PatientRecordTransferSettings;

				default:
					break;
			}

			return null;
		}

		private void LoadSettingsFile(string file)
		{
			object settingsObject = null;

			if (!String.IsNullOrEmpty(file))
			{
				settingsObject = DeserializeObject(file);
			}

			// The server configuration gets four identity fields overwritten with this machine's
			// name and a fixed display name, so the saved XML describes the machine running setup.
			// A file with another root type gives null here and leaves the grid empty.
			if (this._ConfigType == ConfigurationType.WSServerConfiguration)
			{
				ConfigurationSettings tmp = settingsObject as ConfigurationSettings;
				if (tmp != null)
				{
					tmp.NoahSiteIdentification = Environment.MachineName;
					tmp.Name = "Noah Test Setup";
					tmp.BackEndWebServiceName = Environment.MachineName;
					tmp.NoahWebServiceId = Environment.MachineName;

					this.propertyGrid1.SelectedObject = tmp;
				}
			}
			else
			{
				this.propertyGrid1.SelectedObject = settingsObject;
			}
		}

		private void propGridConfig_PropertyChanged(object s, PropertyValueChangedEventArgs e)
		{
			IsDirty = true;
		}

		private void WSServerToolCollectionEditor_WSServerToolPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			IsDirty = true;
		}

		#endregion

		#region Override Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// The editor event is static and holds a reference to this form, so removing the
			// handler lets the disposed dialog be collected and stops it from setting IsDirty
			// later.
			if (disposing)
			{
				WSServerToolCollectionEditor.WSServerToolPropertyValueChanged -= WSServerToolCollectionEditor_WSServerToolPropertyValueChanged;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer Generated Code

		private void InitializeComponent()
		{
			this.bntCancel = new System.Windows.Forms.Button();
			this.bntOk = new System.Windows.Forms.Button();
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// bntCancel
			// 
			this.bntCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bntCancel.Location = new System.Drawing.Point(784, 480);
			this.bntCancel.Name = "bntCancel";
			this.bntCancel.Size = new System.Drawing.Size(75, 23);
			this.bntCancel.TabIndex = 2;
			this.bntCancel.Text = "Cancel";
			this.bntCancel.UseVisualStyleBackColor = true;
			this.bntCancel.Click += new System.EventHandler(this.bntCancel_Click);
			// 
			// bntOk
			// 
			this.bntOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bntOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bntOk.Location = new System.Drawing.Point(703, 480);
			this.bntOk.Name = "bntOk";
			this.bntOk.Size = new System.Drawing.Size(75, 23);
			this.bntOk.TabIndex = 3;
			this.bntOk.Text = "Ok";
			this.bntOk.UseVisualStyleBackColor = true;
			this.bntOk.Click += new System.EventHandler(this.bntOk_Click);
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid1.Location = new System.Drawing.Point(12, 12);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(847, 443);
			this.propertyGrid1.TabIndex = 4;
			this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propGridConfig_PropertyChanged);
			// 
			// NoahWSIPropertyForm
			// 
			this.AcceptButton = this.bntOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(882, 525);
			this.Controls.Add(this.propertyGrid1);
			this.Controls.Add(this.bntOk);
			this.Controls.Add(this.bntCancel);
			this.Name = "NoahWSIPropertyForm";
			this.Text = "Noah WSI Property Settings";
			this.ResumeLayout(false);

		}

		#endregion
	}  
}
