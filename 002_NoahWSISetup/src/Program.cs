/*
 * Starts the setup application with NoahWSISetupForm as its main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace NoahWSISetup
{
	static class Program
	{  
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new NoahWSISetupForm());
		}
	}
}
