/*
 * Runs a one-window setup that checks the installed version in the registry, walks the user
 * through six settings dialogs, then turns integration on through NoahCfgDatabaseIF. Install calls
 * CheckIfNoahVersionIsCorrect first. Only if that passes does it reset the progress bar and call
 * DoInstall, which opens a NoahWSIPropertyForm for each configuration type in a fixed order and
 * advances the bar after each one. Any exception from these steps, including one thrown while a
 * dialog loads its file, ends in a single error message and leaves the window open. Other helpers
 * stop and start the service named by _ServiceName around a DLL copy, and the static constructor
 * configures log4net before any instance logs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;
using NoahCfgDatabaseInterface;
using NOAHBSIntegServerDBCore;
using log4net;
using log4net.Config; 

namespace NoahWSISetup
{
	public class NoahWSISetupForm : Form
	{      
        #region Private Members

        /// <summary>
        /// Lowest accepted installed version, compared as System.Version against the registry
        /// value.
        /// </summary>
        private static readonly string _CurrentVersion = "4.2.0";
        private static readonly string _InstallPath = "InstallPath";
        /// <summary>
        /// Machine-wide key, opened read-only, that holds both the Version and InstallPath values.
        /// </summary>
        private static readonly string _VersionRegKey = @"SOFTWARE\PRIVEVEX\Installationinfo\Noah\v4";
        private static readonly string _VersionVal = "Version";
        /// <summary>
        /// Format for manifest resource names: the namespace, a dot, then the file name.
        /// </summary>
        private static readonly string IconResourceName = "NoahWSISetup.{0}";
        /// <summary>
        /// Set once in the static constructor after configuration is loaded, so every instance logs
        /// through the configured repository.
        /// </summary>
        private static readonly ILog log;

        private string _ServiceName = "NoahServer";

        /// <summary>
        /// Milliseconds StartService waits for Running: 10000 means 10 seconds.
        /// </summary>
        private int _Timeout = 10000;

        private System.Windows.Forms.Button bntCancel;
        private System.Windows.Forms.Button bntInstall;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private IContainer components;

        #endregion

        #region Static Constructor

        /// <summary>
        /// Path.GetFileName keeps only the file name, such as the executable's name plus
        /// ".exe.config". That name is looked for first in a fixed folder under the common
        /// application data folder, then relative to the current directory. If neither exists, no
        /// log configuration is loaded.
        /// </summary>
        static NoahWSISetupForm()
        {

            String logConfigPath = Path.GetFileName(Assembly.GetExecutingAssembly().Location + ".config");
            FileInfo logFile = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), String.Format(@"PRIVEVEX{0}Noah{0}ConfigFiles{0}{1}", Path.DirectorySeparatorChar, Path.GetFileName(logConfigPath))));
            
            if (!logFile.Exists)
            {
                logFile = new FileInfo(logConfigPath);
            }

            if(logFile.Exists)
            {
            // ConfigureAndWatch also reloads the settings if the file changes while setup is
            // running.
            XmlConfigurator.ConfigureAndWatch(LogManager.GetRepository(), logFile);
            }

            log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        }

        #endregion


        #region Public Constructors
        /// <summary>
        /// Logs an environment summary at Info level, starting with a separator line, before the
        /// controls are built. GetEntryAssembly is checked because it can be null when the process
        /// is not started from a managed executable.
        /// </summary>
        public NoahWSISetupForm()
		{
			log.Info("--------------------------------------------------------------------------------");
			log.InfoFormat("CommandLine='{0}'", Environment.CommandLine);
			log.InfoFormat("OSVersion='{0}'", Environment.OSVersion);
			log.InfoFormat("ProcessorCount='{0}'", Environment.ProcessorCount);
			log.InfoFormat("MachineName='{0}'", Environment.MachineName);
			log.InfoFormat("UserDomainName='{0}'", Environment.UserDomainName);
			log.InfoFormat("User='{0}'", Environment.UserName);

			if (Assembly.GetEntryAssembly() != null)
			{
				log.InfoFormat("HostAssembly='{0}'", Assembly.GetEntryAssembly().FullName);
			}

			if (Assembly.GetExecutingAssembly() != null)
			{
				log.InfoFormat("ThisAssembly='{0}'", Assembly.GetExecutingAssembly().FullName);
			}

			log.InfoFormat("DotNETRuntimeVersion='{0}'", Environment.Version.ToString());

			InitializeComponent();

			// Set Default Status
			toolStripStatusLabel1.Text = "Install";

		} 
		#endregion

		#region Private Event Handlers

		private void bntCancel_click(object sender, EventArgs e)
		{
			this.Close();
		} 

  
        /// <summary>
        /// Marquee shows activity during the registry check, and InitiateProgressBarStep then
        /// switches to counted blocks. A failed check throws here, so DoInstall never runs and the
        /// same catch reports the failure.
        /// </summary>
        private void bntInstall_Click(object sender, EventArgs e)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Enter: {0}", MethodInfo.GetCurrentMethod().Name);
                }

                progressBar1.Style = ProgressBarStyle.Marquee;

                if (!CheckIfNoahVersionIsCorrect(_CurrentVersion))
                {
                    throw new Exception("You are trying to install a Noah WSI license, but it is not supported by the version of Noah that you are running");
                }

                InitiateProgressBarStep();
                DoInstall();
            }
            catch (Exception ex)
            {
                // The window stays open after a failure so Install can be pressed again; dialogs
                // already confirmed with OK have already written their settings to the database.
                MessageBox.Show(this, String.Format("Error encountered during setup: {0}", ex), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Leave: {0}", MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false when the registry key or Version value is absent, or when its parts are
        /// not numeric.
        /// </summary>
        private bool CheckIfNoahVersionIsCorrect(string currentVersion)
        {
            bool installOk = false;

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Enter: {0}", MethodInfo.GetCurrentMethod().Name);
            }

            toolStripStatusLabel1.Text = "Validating Noah version";

            // If the key is missing, installOk stays false and the caller throws its
            // unsupported-version message.
            RegistryKey noahRegKey = Registry.LocalMachine.OpenSubKey(_VersionRegKey, false);
            if (noahRegKey != null)
            {
                Version installed;
                // A Version value stored as a non-string registry type throws InvalidCastException
                // here.
                string noahVersion = (string)noahRegKey.GetValue(_VersionVal);
                noahRegKey.Close();

                if (noahVersion == null) return installOk;

                string[] versions = noahVersion.Split('.');

                // The first three dot-separated parts are compared part by part with currentVersion
                // and any further parts are ignored: "4.10.1" passes, "4.1.10" does not. Fewer
                // than three parts throws IndexOutOfRangeException, which reaches the caller's catch.
                if (!Version.TryParse(versions[0] + "." + versions[1] + "." + versions[2], out installed))
                {
                    return installOk;
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Installed Noah version: {0}", installed);
                }

                // With currentVersion "4.2.0": installed 4.2.0 or 5.0.0 passes, and 4.1.9 fails.
                if (installed >= new Version(currentVersion))
                {
                    installOk = true;
                }
            }

            return installOk;
        }
        
        /// <summary>
        /// Blocks on six modal dialogs, one per configuration type, each reading its XML file from
        /// the shared folder chosen below. Integration is turned on only after all six have
        /// returned, whether each was saved or skipped.
        /// </summary>
        private void DoInstall()
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Enter: {0}", MethodInfo.GetCurrentMethod().Name);
			}

            string installPath = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"PRIVEVEX Shared");
            }
            else
            {
                installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"PRIVEVEX Shared");
            }

            ShowNoahWSIPropertyForm(Path.Combine(installPath, "WebServiceSettings.xml"), ConfigurationType.WSServerConfiguration);
			progressBar1.PerformStep();

			ShowNoahWSIPropertyForm(Path.Combine(installPath, "WebServiceEmailSettings.xml"), ConfigurationType.WSEmailConfiguration);
			progressBar1.PerformStep();

			ShowNoahWSIPropertyForm(Path.Combine(installPath, "WebServiceExportSettings.xml"), ConfigurationType.WSServerExportRelatedSettings);
			progressBar1.PerformStep();

			ShowNoahWSIPropertyForm(Path.Combine(installPath, "WebServiceImportSettings.xml"), ConfigurationType.WSServerImportRelatedSettings);
			progressBar1.PerformStep();

			ShowNoahWSIPropertyForm(Path.Combine(installPath, "WebServiceDBSettings.xml"), ConfigurationType.WSDBConfiguration);
			progressBar1.PerformStep();

			ShowNoahWSIPropertyForm(Path.Combine(installPath, "WebServicePatientRecordSettings.xml"), ConfigurationType.PatientRecord);
			progressBar1.PerformStep();

			// The six dialogs moved the bar from 0 to 6, and this seventh step fills it to its
			// Maximum of 7 before the database call.
			progressBar1.PerformStep();

			// The interface object is disposed right after the toggle, before the success messages
			// are shown.
			using (NoahCfgDatabaseIF cfgInterface = new NoahCfgDatabaseIF())
			{
				cfgInterface.ToggelWebServiceIntegration(true);
			}

			MessageBox.Show(this, "Installation was successful", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);

            MessageBox.Show(this, "You will need to restart your system, before your changes are activated.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Closing the main form ends Application.Run in Program.Main, so the process exits
            // after the two messages.
            Close();
		} 

        /// <summary>
        /// The runas verb needs UseShellExecute set to true to request elevation. Process.Start
        /// returns without waiting, so nothing here sees the setup program's result or exit code.
        /// </summary>
        private void InstallChart()
        {
            // Install Chart dll's.
            ProcessStartInfo info = new ProcessStartInfo();

            string sharedFilesPath = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                sharedFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"PRIVEVEX Shared");
            }
            else
            {
                sharedFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"PRIVEVEX Shared");
            }

            info.FileName = Path.Combine(sharedFilesPath, "Setup.EXE");

            info.Verb = "runas"; // Run as administrator.
            info.UseShellExecute = true;
            info.Arguments = " /qn /L [i][w][e][a][r][u][c][m][p][v][+][!]LogFile.txt";
            Process.Start(info);
        }

        /// <summary>
        /// Returns an empty string when the key is absent, and null when the key exists without an
        /// InstallPath value.
        /// </summary>
        private string GetNoah4InstallPath()
        {
            string installPath = string.Empty;

            // Check Noah Version pull InstallPath from registry
            RegistryKey noahRegKey = Registry.LocalMachine.OpenSubKey(_VersionRegKey, false);
            if (noahRegKey != null)
            {
                installPath = (string)noahRegKey.GetValue(_InstallPath);
            }

            return installPath;
        }

		/// <summary>
		/// Asks for "NoahWSISetup.Noah_blue_32.ico". GetManifestResourceStream returns null if no
		/// resource has that name, and the caller owns any stream returned.
		/// </summary>
		private static Stream GetResourceStream()
		{
			string iconFile = "Noah_blue_32.ico";

			return Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format(IconResourceName, iconFile));
		}

		/// <summary>
		/// Falls back to Stopped when the query throws, for example when no service has that name,
		/// after showing the error. Callers cannot tell this apart from a real Stopped.
		/// </summary>
		private ServiceControllerStatus GetServiceStatus()
		{
			ServiceControllerStatus ret = ServiceControllerStatus.Stopped;
			ServiceController controller = new ServiceController(_ServiceName);
			try
			{
				ret = controller.Status;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return ret;
		}


		/// <summary>
		/// Seven one-unit steps match the seven PerformStep calls in DoInstall, replacing the
		/// designer's Step of 11.
		/// </summary>
		private void InitiateProgressBarStep()
		{
			progressBar1.Minimum = 0;
			progressBar1.Maximum = 7;
			progressBar1.Step = 1;
			progressBar1.Style = ProgressBarStyle.Blocks;
		}

		/// <summary>
		/// Copies NoahWebIntegration.dll from the current directory over the one in the registry's
		/// install path, then deletes the source. The finally block restarts the service whether or
		/// not the copy worked, and any failure is logged and returns false.
		/// </summary>
		private bool ReplaceDll()
		{
			bool copyOk = false;

			try
			{
				String currentDirectory = Directory.GetCurrentDirectory();

				string noah4InstallPath = GetNoah4InstallPath();
				StopService();
				File.Copy(Path.Combine(currentDirectory, "NoahWebIntegration.dll"), Path.Combine(noah4InstallPath, "NoahWebIntegration.dll"), true);

				copyOk = true;

				if (copyOk)
				{
					// remove file
					File.Delete(Path.Combine(currentDirectory, "NoahWebIntegration.dll"));
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("ReplaceDll failed: {0}", ex);

				copyOk = false;
			}
			finally
			{
				StartService();
			}

			return copyOk;
		}

		/// <summary>
		/// The status label names the file under review while the dialog is open. Disposing the
		/// dialog also unhooks its handler from the static editor event.
		/// </summary>
		private void ShowNoahWSIPropertyForm(string settingsName, ConfigurationType configurationType)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Enter: {0}", MethodInfo.GetCurrentMethod().Name);
				log.DebugFormat("Settings Name: {0} Configuration Type: {1}", settingsName, configurationType);
			}

			// Set Status Name
			toolStripStatusLabel1.Text = String.Format("Review settings: {0}", settingsName);

			NoahWSIPropertyForm serverSettingsForm = new NoahWSIPropertyForm(settingsName, configurationType);
			DialogResult result = serverSettingsForm.ShowDialog(this);
			// A dialog is not disposed when it closes.
			serverSettingsForm.Dispose();

			// Choosing Cancel in the confirmation opens a fresh dialog through recursion, which
			// reloads the file, so edits from the cancelled dialog are lost. The loop ends only
			// when the user accepts the warning or closes a dialog with OK, and each retry adds a
			// stack frame.
			if (result == DialogResult.Cancel)
			{
				if (MessageBox.Show(this, String.Format("You have chosen not to set the {0} for Noah WSI, please note that it may lead to undesired behavior – continue? ", configurationType), "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
				{
					ShowNoahWSIPropertyForm(settingsName, configurationType);
				}
			}
		}

		private void StartService()
		{
			ServiceController controller = new ServiceController(_ServiceName);
			try
			{
				// If the service is not Running within _Timeout, WaitForStatus throws
				// System.ServiceProcess.TimeoutException, which is shown like any other start
				// error.
				TimeSpan tout = TimeSpan.FromMilliseconds(_Timeout);
				controller.Start();
				controller.WaitForStatus(ServiceControllerStatus.Running, tout);
				GetServiceStatus();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void StopService()
		{
			ServiceController controller = new ServiceController(_ServiceName);
			try
			{
				controller.Stop();
				// This overload has no timeout, so setup waits until the service reports Stopped.
				controller.WaitForStatus(ServiceControllerStatus.Stopped);
				// GetServiceStatus also reports Stopped when its own query fails, so this message
				// appears only when a real non-stopped status is read.
				if (GetServiceStatus() != ServiceControllerStatus.Stopped)
				{
					MessageBox.Show(this, "The installer could not stop Noah server service. please stop it manually before pressing Ok", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion

		#region Override Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer Generated Code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoahWSISetupForm));
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.bntCancel = new System.Windows.Forms.Button();
			this.bntInstall = new System.Windows.Forms.Button();
			this.statusStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
			this.statusStrip1.Location = new System.Drawing.Point(0, 222);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(929, 22);
			this.statusStrip1.TabIndex = 0;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(118, 17);
			this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(12, 147);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(905, 35);
			this.progressBar1.Step = 11;
			this.progressBar1.TabIndex = 1;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackgroundImage = global::NoahWSISetup.Properties.Resources.logowave;
			this.pictureBox1.Location = new System.Drawing.Point(12, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(134, 134);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(164, 38);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(427, 24);
			this.label1.TabIndex = 3;
			this.label1.Text = "Install Noah business system web integration";
			// 
			// bntCancel
			// 
			this.bntCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bntCancel.Location = new System.Drawing.Point(842, 189);
			this.bntCancel.Name = "bntCancel";
			this.bntCancel.Size = new System.Drawing.Size(75, 23);
			this.bntCancel.TabIndex = 4;
			this.bntCancel.Text = "Cancel";
			this.bntCancel.UseVisualStyleBackColor = true;
			this.bntCancel.Click += new System.EventHandler(this.bntCancel_click);
			// 
			// bntInstall
			// 
			this.bntInstall.Location = new System.Drawing.Point(761, 189);
			this.bntInstall.Name = "bntInstall";
			this.bntInstall.Size = new System.Drawing.Size(75, 23);
			this.bntInstall.TabIndex = 5;
			this.bntInstall.Text = "Install";
			this.bntInstall.UseVisualStyleBackColor = true;
			this.bntInstall.Click += new System.EventHandler(this.bntInstall_Click);
			// 
			// NoahWSISetupForm
			// 
			this.CancelButton = this.bntCancel;
			this.ClientSize = new System.Drawing.Size(929, 244);
			this.Controls.Add(this.bntInstall);
			this.Controls.Add(this.bntCancel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.statusStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "NoahWSISetupForm";
			this.Text = "Noah WSI Setup";
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}  
}
