/*
 * Runs the whole form against a configured installation whose records are written as tab-separated
 * lines, and checks the report text. Report shows the form and pumps messages once so the Shown
 * handler runs its check before the text is read.
 */
using System.Windows.Forms;
using Xunit;

namespace InstallCheck.Tests {
	public class FormTests {
		static string Report() {
			using (Form1 form = new Form1()) {
				form.Show();
				Application.DoEvents();
				// The report box is the form's only control.
				return form.Controls[0].Text;
			}
		}

		[Fact]
		public void ReportListsOrgsWithSiteConfigurationAndUsers() {
			string programs = Installation.Create();
			Installation.Write(programs, "Runtime/orgs",
				"SYSORG\tSystem\t0\tSYSORG\t0\tDBHOST.SYSDSN\t0\tADMIN\t\t0\t0",
				"TOYCO\tToy Company\t1\tSYSORG\t2\tSQLHOST..TOYDB\t0\tsa\t\t0\t0");
			Installation.Write(programs, "Runtime/users", "ADMIN\tAdministrator\t0\t0\tENG");
			Installation.Write(programs, "SharedData/sitecnfg", "TOYCO\tC-7\tToy Client\t1\tDealer D\tConsultant C\tContact P");

			string report = Report();

			Assert.Contains("Org SYSORG: System, system", report);
			Assert.Contains("Pervasive.SQL  Server: DBHOST  DSN: SYSDSN  Database: SYSDSN  ServerName: DBHOST", report);
			// SYSORG has no site record, so its lookup fails and the code is written in place of
			// its client lines.
			Assert.Contains("sitecnfgGet: 51", report);
			Assert.Contains("Org TOYCO: Toy Company, company", report);
			// TOYCO's location SQLHOST..TOYDB has an empty middle part, so the DSN is empty and
			// three spaces follow "DSN:".
			Assert.Contains("Microsoft SQL Server  Server: SQLHOST  DSN:   Database: TOYDB  ServerName: SQLHOST", report);
			Assert.Contains("Client: C-7 Toy Client  Opt-in: True", report);
			Assert.Contains("Dealer: Dealer D  Consultant: Consultant C  Contact: Contact P", report);
			Assert.Contains("User ADMIN: Administrator, ENG", report);
			Assert.Contains("Installation Check completed.", report);
		}

		[Fact]
		public void ReportWithoutConfigurationSaysThePathsCannotBeHad() {
			// With the configuration key gone, AccpacPaths throws. RunCheck returns before the
			// listings, so "completed" never appears.
			Installation.RemoveConfiguration();

			string report = Report();

			Assert.Contains("Error: Error getting Accpac Paths.", report);
			Assert.DoesNotContain("completed", report);
		}
	}
}
