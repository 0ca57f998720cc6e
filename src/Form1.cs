/*
 * When the window is first shown, it checks the installation and appends a plain-text report to
 * its read-only box. RunCheck first reads the configured folders and, if they cannot be had,
 * writes the error and stops. Otherwise it runs the org listing and then the user listing, each
 * through RunPart, so an exception in one is written and the other still runs. Each listing opens
 * its records, walks from GetGE("") with GetNext, writes any unexpected ending code through
 * Succeeded, and closes in a finally block.
 */
using System;
using System.Windows.Forms;
using InstallCheck.Properties;

namespace InstallCheck {
	/// <summary>
	/// The main window: runs the installation check once when it is shown and writes the report.
	/// </summary>
	public partial class Form1 : Form {
		public Form1() {
			InitializeComponent();
			Text = Resources.LOG_BANNER;
		}

		/// <summary>
		/// Shown is raised only on the form's first display, so the check runs once per window.
		/// </summary>
		void Form1_Shown(object sender, EventArgs e) {
			RunCheck();
		}

		void Write(string format, params object[] args) {
			textBoxReport.AppendText(string.Format(format, args) + Environment.NewLine);
		}

		/// <summary>
		/// Writes a native call's code when it is not 0, and tells whether it was.
		/// </summary>
		bool Succeeded(string call, int err) {
			if (err != 0) {
				Write("{0}: {1} {2}", Resources.MSG_TITLE_ERROR, call, err);
			}
			return err == 0;
		}

		void RunCheck() {
			// The total time is a TimeSpan. A run of 3.5 seconds prints as 00:00:03.5000000.
			DateTime started = DateTime.Now;
			Write(Resources.LOG_BANNER);
			Write("{0}: {1}", Resources.STARTED, started);

			try {
				// Passing null means a missing registry value throws rather than being filled in.
				// The early return then skips both listings and the completed line.
				AccpacPaths paths = new AccpacPaths(null);
				Write("Runtime: {0}", paths.RuntimePath);
				Write("Shared data: {0}", paths.SharedDataPath);
			}
			catch (ApplicationException ex) {
				Write("{0}: {1}", Resources.MSG_TITLE_ERROR, ex.Message);
				return;
			}

			// The completed line and total time are written even when a part threw, because
			// RunPart writes the exception and returns normally.
			RunPart(CheckOrgs);
			RunPart(CheckUsers);

			Write(Resources.MSG_COMPLETED);
			Write("{0}: {1}", Resources.MSG_TOTAL_TIME, DateTime.Now - started);
		}

		void RunPart(Action part) {
			try {
				part();
			}
			catch (Exception ex) {
				Write("{0}: {1}", Resources.ERROR_EXCEPTION, ex.Message);
			}
		}

		void CheckOrgs() {
			Orgs orgs = new Orgs();
			SITECNFG site = new SITECNFG();
			try {
				// Returning here still runs the finally block, which closes both record sets.
				if (!Succeeded("orgOpen", orgs.Open())) {
					return;
				}
				// A failed site open does not stop the listing; it only leaves out each org's
				// client and dealer lines.
				bool siteOpen = Succeeded("sitecnfgOpen", site.Open());

				int err;
				// BAD_DATA is a record whose database location did not split; it is listed all the same.
				for (err = orgs.GetGE(""); err == 0 || err == Ecodes.BAD_DATA; err = orgs.GetNext()) {
					Write("Org {0}: {1}, {2}", orgs.OrgID, orgs.Description, orgs.Type == Orgs.SYSTEM ? "system" : "company");
					Write("    {0}  Server: {1}  DSN: {2}  Database: {3}  ServerName: {4}",
						orgs.ServerType, orgs.Server, orgs.DSN, orgs.Database, orgs.ServerName);
					if (siteOpen) {
						int siteErr = site.Get(orgs.OrgID);
						if (siteErr == 0) {
							Write("    Client: {0} {1}  Opt-in: {2}", site.clientID.TrimEnd(), site.clientName.TrimEnd(), site.optIn);
							Write("    Dealer: {0}  Consultant: {1}  Contact: {2}",
								site.dealerName.TrimEnd(), site.consultantName.TrimEnd(), site.contactName.TrimEnd());
						}
						else {
							Write("    sitecnfgGet: {0}", siteErr);
						}
					}
				}
				// The loop stops on the first code that is neither 0 nor BAD_DATA. EOF is the
				// normal end; any other code is written, even one that came from GetGE.
				if (err != Ecodes.EOF) {
					Succeeded("orgGetNext", err);
				}
			}
			finally {
				site.Close();
				orgs.Close();
			}
		}

		void CheckUsers() {
			User user = new User();
			try {
				if (!Succeeded("usrOpen", user.Open())) {
					return;
				}
				int err;
				// Unlike orgs, a BAD_DATA code ends the user loop.
				for (err = user.GetGE(""); err == 0; err = user.GetNext()) {
					Write("User {0}: {1}, {2}", user.UserID, user.UserName, user.Language);
				}
				if (err != Ecodes.EOF) {
					Succeeded("usrGetNext", err);
				}
			}
			finally {
				user.Close();
			}
			// A failed usrOpen returns inside the try block, so this line is written only when the
			// user file opened.
			Write("Supports increased password complexity: {0}", user.SupportsIncreasedPasswordComplexity);
		}
	}
}
