/*
 * Exercises the record classes directly over tab-separated files in Runtime and SharedData. It
 * covers site lookups, org writes whose location is packed by driver, user navigation in key
 * order, and opening a database link that drops an org's tables. Each test creates its own
 * installation, so no file carries over from another test.
 */
using System.IO;
using Xunit;

namespace InstallCheck.Tests {
	public class RecordTests {
		[Fact]
		public void SiteConfigurationGivesTheOrgsFieldsAndTheCodeOfAMissingKey() {
			string programs = Installation.Create();
			Installation.Write(programs, "SharedData/sitecnfg", "TOYCO\tC-7\tToy Client\t1\tDealer D\tConsultant C\tContact P");
			SITECNFG site = new SITECNFG();
			// Get before Open throws instead of returning a code.
			Assert.Throws<System.ApplicationException>(() => site.Get("TOYCO"));

			Assert.Equal(0, site.Open());
			Assert.Equal(0, site.Get("TOYCO"));
			// A missing key is a code, not an exception.
			Assert.Equal(Ecodes.NOT_FOUND, site.Get("NOORG"));
			Assert.Equal(0, site.Close());

			// Fields stay readable after Close. They come back padded with trailing spaces, so
			// orgID is compared as "TOYCO " and the others are trimmed.
			Assert.Equal("TOYCO ", site.orgID);
			Assert.Equal("C-7", site.clientID.TrimEnd());
			Assert.Equal("Toy Client", site.clientName.TrimEnd());
			Assert.True(site.optIn);
			Assert.Equal("Dealer D", site.dealerName.TrimEnd());
			Assert.Equal("Consultant C", site.consultantName.TrimEnd());
			Assert.Equal("Contact P", site.contactName.TrimEnd());
		}

		static void AddOrg(Orgs orgs, string id, ushort driver, string server, string dsn, string database) {
			orgs.OrgID = id;
			orgs.Description = "Org " + id;
			orgs.Type = Orgs.COMPANY;
			orgs.DriverID = driver;
			// A null server leaves Server unassigned, so it keeps whatever value the object
			// already holds.
			if (server != null) {
				orgs.Server = server;
			}
			orgs.DSN = dsn;
			orgs.Database = database;
			Assert.Equal(0, orgs.Insert());
		}

		static void AssertLocation(Orgs orgs, string server, string dsn, string database) {
			Assert.Equal(server, orgs.Server);
			Assert.Equal(dsn, orgs.DSN);
			Assert.Equal(database, orgs.Database);
		}

		[Fact]
		public void OrgsAreWrittenWithTheirLocationPackedByDriverAndReadBack() {
			string programs = Installation.Create();
			// BADLOC's location "A.B.C" has three parts and does not split.
			Installation.Write(programs, "Runtime/orgs", "BADLOC\tBad\t1\tSYSORG\t0\tA.B.C\t0\t\t\t0\t0");
			Orgs orgs = new Orgs();
			Assert.Equal(0, orgs.Open());
			AddOrg(orgs, "SQLDSN", DBS.DBDRVR_ID_SQLS, null, "ODBCDSN", "DSNDB"); // Server never assigned
			AddOrg(orgs, "PVS", DBS.DBDRVR_ID_BTRV, "PVHOST", "PVDSN", "");
			AddOrg(orgs, "SQL", DBS.DBDRVR_ID_SQLS, "SQLHOST", "", "SQLDB");

			Assert.Equal(0, orgs.Get("PVS"));
			Assert.Equal("Pervasive.SQL", orgs.ServerType);
			// With the driver at DBDRVR_ID_BTRV, the database reads back as the DSN. The empty
			// database given is not kept: PVHOST, PVDSN and "" return as PVHOST, PVDSN and PVDSN.
			AssertLocation(orgs, "PVHOST", "PVDSN", "PVDSN");
			Assert.Equal(0, orgs.Get("SQL"));
			Assert.Equal("Microsoft SQL Server", orgs.ServerType);
			// With the driver at DBDRVR_ID_SQLS and a server given, the server and database come
			// back and the DSN is empty.
			AssertLocation(orgs, "SQLHOST", "", "SQLDB");
			Assert.Equal(0, orgs.Get("SQLDSN"));
			// With the driver at DBDRVR_ID_SQLS and no server, the DSN and database come back with
			// an empty server.
			AssertLocation(orgs, "", "ODBCDSN", "DSNDB");

			// Keys run BADLOC, PVS, SQL, SQLDSN, so GetGE("") lands on BADLOC. It still fills the
			// record, with an empty location, and GetNext moves past it.
			Assert.Equal(Ecodes.BAD_DATA, orgs.GetGE(""));
			Assert.Equal("BADLOC", orgs.OrgID);
			AssertLocation(orgs, "", "", "");
			Assert.Equal(0, orgs.GetNext());
			Assert.Equal("PVS", orgs.OrgID);

			// Update writes the current record back, repacking the changed server.
			orgs.Description = "Renamed";
			orgs.Server = "NEWHOST";
			Assert.Equal(0, orgs.Update());
			Assert.Equal(0, orgs.Get("PVS"));
			Assert.Equal("Renamed", orgs.Description);
			Assert.Equal("NEWHOST", orgs.Server);

			// Delete removes the current record, here PVS.
			Assert.Equal(0, orgs.Delete());
			Assert.Equal(Ecodes.NOT_FOUND, orgs.Get("PVS"));
			Assert.Equal(0, orgs.Close());
		}

		[Fact]
		public void UsersAreReadInKeyOrderAndWrittenUnderTheirUserID() {
			string programs = Installation.Create();
			Installation.Write(programs, "Runtime/users", "ADMIN\tAdministrator\t0\t0\tENG", "CLERK\tClerk\t1\t0\tFRA");
			User user = new User();
			Assert.Equal(0, user.Open());

			Assert.Equal(0, user.Get("ADMIN"));
			Assert.Equal("Administrator", user.UserName);
			// Changing the key after a Get and then inserting adds a copy of ADMIN's fields under
			// ADMIN2.
			user.UserID = "ADMIN2";
			Assert.Equal(0, user.Insert());

			// ADMIN1 sorts between ADMIN and ADMIN2, so the first key at or above it is ADMIN2.
			Assert.Equal(0, user.GetGE("ADMIN1"));
			Assert.Equal("ADMIN2", user.UserID);
			Assert.Equal(0, user.GetNext());
			Assert.Equal("CLERK", user.UserID);
			Assert.Equal("Clerk", user.UserName);
			Assert.Equal("FRA", user.Language);
			Assert.Equal(Ecodes.EOF, user.GetNext());
			// CLERK sorts above "B", so the last key at or below "B" is ADMIN2.
			Assert.Equal(0, user.GetLE("B"));
			Assert.Equal("ADMIN2", user.UserID);
			Assert.Equal(0, user.GetPrev());
			Assert.Equal("ADMIN", user.UserID);
			Assert.Equal(Ecodes.EOF, user.GetPrev());

			// The buffer holds ADMIN's fields after the last GetPrev, so Update writes them under
			// CLERK. That is why CLERK then reads back as Administrator.
			user.UserID = "CLERK";
			Assert.Equal(0, user.Update());
			Assert.Equal(0, user.Get("CLERK"));
			Assert.Equal("Administrator", user.UserName);

			// Delete removes the record whose key is in the buffer.
			user.UserID = "ADMIN2";
			Assert.Equal(0, user.Delete());
			Assert.Equal(Ecodes.NOT_FOUND, user.Get("ADMIN2"));
			Assert.Equal(0, user.Close());
		}

		[Fact]
		public void DatabaseLinkEmptiesTheOrgsDatabaseAndNeedsAKnownOrg() {
			string programs = Installation.Create();
			Installation.Write(programs, "Runtime/orgs", "TOYCO\tToy Company\t1\tSYSORG\t0\tDBHOST.TOYDSN\t0\t\t\t0\t0");
			Installation.Write(programs, "Runtime/users", "ADMIN\tAdministrator\t0\t0\tENG");
			// The org's database is the Runtime/TOYCO folder that holds its table file.
			string database = Path.Combine(programs, "Runtime", "TOYCO");
			Directory.CreateDirectory(database);
			File.WriteAllText(Path.Combine(database, "ARCUS.DAT"), "records");

			DBS dbs = new DBS();
			dbs.UserId = "ADMIN";
			dbs.ID = "ADMIN";
			dbs.PW = "";
			dbs.Driver = DBS.DBDRVR_ID_BTRV;
			dbs.Database = "DBHOST.TOYDSN";
			dbs.Flags = 0;
			dbs.ProgramName = "ICHECK";
			dbs.ProfileID = "";
			dbs.OrgId = "TOYCO";
			Assert.Equal(0, dbs.Open());
			Assert.NotEqual(0, dbs.LinkNo);
			// Dropping all tables empties that folder.
			Assert.Equal(0, dbs.DropAllTables());
			Assert.Empty(Directory.GetFiles(database));
			Assert.Equal(0, dbs.Close());

			dbs.OrgId = "NOORG";
			// Open fails with NOT_FOUND when the org ID names no org.
			Assert.Equal(Ecodes.NOT_FOUND, dbs.Open());
		}
	}
}
