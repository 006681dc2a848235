using System;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Drawing;

//This file requires the .Net 4.8 Developer Pack, https://dotnet.microsoft.com/en-us/download/dotnet-framework/net48
namespace TorbeTra.HelpViewerEmbeddedClient
{
    /// <summary>
    /// Finds an installed help viewer, loads its embedded component through reflection and keeps
    /// the resulting help system for the caller to show.
    /// </summary>
    public class HelpViewerEmbeddedClient
    {
		// The human readable title in the output of the Default embedded help system
		public virtual string Title
		{ get { return mHelpSystemTitle; } } private string mHelpSystemTitle = "My Help";

		private string mHelpSystemPath;
		private string mHelpViewerPath;
		private IEmbeddedHelpSystem mHelpSystem;
		private Icon mIcon;
		public IEmbeddedHelpSystem HelpSystem { get { return mHelpSystem; } }

		/// <summary>
		/// Creates an instance of the embedded client
		/// </summary>
		public HelpViewerEmbeddedClient () { }
		public HelpViewerEmbeddedClient (string title) { this.mHelpSystemTitle = title; }
		public HelpViewerEmbeddedClient (string title, Icon icon)
		{ this.mHelpSystemTitle = title; this.mIcon = icon; }
		/// <summary>
		/// The finalizer unhooks the resolve handler; until it runs, the handler stays attached and
		/// keeps this instance reachable.
		/// </summary>
		~HelpViewerEmbeddedClient ()
		{ AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler (this.CurrentDomain_AssemblyResolve); }

		/// <summary>
		/// Creates an instance of the Default embedded help system.
		/// </summary>
		/// <param name="helpsystem">The M<.mchelp> file to open in the help system</param>
		/// <returns>A success flag</returns>
		public bool TryLoad (string helpsystem)
		{
			// Any failure inside Load, including a missing file or viewer, is reported only as
			// false.
			try { Load (helpsystem); return true; }
			catch (Exception) {
				return false;
			}
		}
		/// <summary>
		/// Creates an instance of the embedded Default help system and loads an M<.mchelp> using a Default title.
		/// If the creation of the instance fails or if the help system fails to load,
		/// these methods will throw Errors which must be handled by the caller.
		/// </summary>
		/// <param name="helpsystem">The M<.mchelp> file to open in the help system</param>
		public void Load (string helpsystem)
		{
			// Verify that the file exists
			if (!File.Exists (helpsystem)) {
				throw new ArgumentException ("Help Viewer: Helpsystem does not exist: " + helpsystem);
			}
			// The path is stored before the viewer lookup, so it stays set even when a later step
			// throws.
			mHelpSystemPath = helpsystem;
			// Verify that Help Viewer is installed and find its install path
			try {
				// The registry entry is preferred; if the key is absent, OpenSubKey returns null
				// and the next line throws, which the catch below absorbs.
				var pathKey = Registry.CurrentUser.OpenSubKey ("Software\\TorbeTra Software\\Help Viewer\\Global", false);
				var possiblePath = (string)pathKey.GetValue ("Path");
				// A registry path that does not point to an existing file is ignored and the
				// default folders are tried.
				if (possiblePath != null && File.Exists (possiblePath)) {
					mHelpViewerPath = possiblePath;
				}
			} catch (Exception) {
				// registry does not contain helpviewer path, check for msi default install
			} // never mind errors - they likely indicate the keys simply don't exist
			// The 64-bit Program Files folder is tried first (ProgramW6432 names it also to a 32-bit
			// process), then the 32-bit one; the first match wins.
			if (mHelpViewerPath == null) {
				string[] pathVariables = new string[] { "ProgramW6432", "ProgramFiles", "ProgramFiles(x86)" };
				string pathPremise = "TorbeTra Software\\TorbeTra Help Viewer V6.3\\HelpViewer.app\\HelpViewer.exe";
				bool found = false;
				foreach (var pathVariable in pathVariables) {
					var path = Environment.GetEnvironmentVariable (pathVariable);
					// If the environment variable is unset, path is null and the check becomes a
					// relative path beginning with a backslash.
					var checkPath = string.Format ("{0}\\{1}", path, pathPremise);
					if (File.Exists (checkPath)) {
						found = true;
						mHelpViewerPath = checkPath;
						break;
					}
				}
				if (! found) {
					throw new ArgumentException ("Help Viewer: Failed to locate TorbeTra Help Viewer (is it installed?)");
				}
			}
			// Verify that the embedded application is installed
			var dllToLoad = Path.GetDirectoryName (mHelpViewerPath) + "\\B3.HelpViewerKit.dll";
			if (!File.Exists (dllToLoad)) {
				throw new ArgumentException (string.Format ("Help Viewer: assembly {0} does not exist", dllToLoad));
			}
			// Create an instance of the embedded application
			string appName = "HelpViewerEmbeddedApplication";
			string appNamespace = "B3.HelpViewerKit";
			// The handler is attached before loading so dependencies of the viewer DLL resolve
			// from its own folder; a repeated Load replaces this client's subscription.
			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler (this.CurrentDomain_AssemblyResolve);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler (this.CurrentDomain_AssemblyResolve);
			var appType = Assembly.LoadFile (dllToLoad).GetType (appNamespace + "." + appName);
			var constructor = appType.GetConstructor (new Type[] { });
			var helpsys = (IEmbeddedHelpSystem)constructor.Invoke (new object[] { });
			// Startup must run before Load on the new instance.
			helpsys.Startup ();
			// Pass the FilePath to the help system to manage
			helpsys.Load (mHelpSystemPath, mHelpSystemTitle, this.mIcon);
			// mHelpSystem.Show or mHelpSystem.ShowPanel () is the last thing the caller should do
			// so don't call that here, let the caller do that so they know when the package is loaded
			mHelpSystem = helpsys;
		}

		/// <summary>
		/// Used internally to intialize the reference to the target assemblies
		/// </summary>
		/// <param name="sender">Passed by the calling context, the source of the notification</param>
		/// <param name="args">Passed by the calling context, the context and params of the reference request</param>
		/// <returns>The Assembly for the embedded DLL, or null when it is not there</returns>
		private System.Reflection.Assembly CurrentDomain_AssemblyResolve (object sender, ResolveEventArgs args)
		{
			// A requesting assembly that is not given, or not loaded from a file, has no folder.
			var loadIn = string.IsNullOrEmpty (args.RequestingAssembly?.Location) ? null : Path.GetDirectoryName (args.RequestingAssembly.Location);
			// Takes the simple name before the first comma, or the whole name.
			var reqAssyName = args.Name.Split (',')[0];
			bool useLoadFrom = true;
			// This library itself is loaded from the app's root instead of the requesting
			// assembly's folder.
			if (reqAssyName == "TorbeTra.HelpViewerEmbeddedClient") {
				// Load the dll from the app's root
				loadIn = AppDomain.CurrentDomain.BaseDirectory;
				useLoadFrom = false;
			}
			var toLoad = loadIn == null ? null : Path.Combine (loadIn, reqAssyName + ".dll");
			// What is not there is left to the runtime and to the program's other handlers.
			if (!File.Exists (toLoad)) {
				return null;
			}
			if (useLoadFrom) {
				return Assembly.LoadFrom (toLoad);
			} else {
				var loadName = new AssemblyName () {
					CodeBase = toLoad
				};
				return Assembly.Load (loadName);
			}
		}

		private void AssertHelpSystem ()
		{
			if (mHelpSystem == null) {
				throw new Exception ("Help Viewer: There is no loaded help system");
			}
		}
	}
} // namespace
