// Stand-in for the ERP's main program in the stand-in installation: only its file version is read.
[assembly: System.Reflection.AssemblyFileVersion("6.9.0.0")]

static class Accpac {
	static void Main() {
	}
}
