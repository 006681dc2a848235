/*
 * Tests HelpViewerEmbeddedClient against a stub viewer tree, checking where Load is expected to
 * find the viewer: the registry "Path" value first, then ProgramFiles, then ProgramFiles(x86).
 * They also check its error messages, TryLoad, and F1 forwarding. Each test calls Setup before
 * creating a client. The constructor and Dispose reset the registry and environment, and Dispose
 * closes leftover forms so ViewerWindow sees only the current test's window.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using Microsoft.Win32;
using TorbeTra.HelpViewerEmbeddedClient;
using Xunit;

/// <summary>
/// One class, so the tests that change the registry and the environment never run in parallel.
/// </summary>
public class HelpViewerEmbeddedClientTests : IDisposable
{
	const string GlobalKey = "Software\\TorbeTra Software\\Help Viewer\\Global";
	static readonly string StubProgramFiles = Path.GetFullPath (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/ProgramFiles"));
	static readonly string StubViewer = Path.Combine (StubProgramFiles, "TorbeTra Software/TorbeTra Help Viewer V6.3/HelpViewer.app/HelpViewer.exe");
	// Holds the help file and no viewer.
	readonly string mFolder = Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ())).FullName;
	readonly string mHelpFile;

	public HelpViewerEmbeddedClientTests ()
	{
		mHelpFile = Path.Combine (mFolder, "Test.mchelp");
		// An empty file is enough, since these tests only need the help file to exist.
		File.WriteAllText (mHelpFile, "");
		// Clears the key and both variables so a real installation can't satisfy a test that
		// expects no viewer to be found.
		Setup (null, null, null);
	}

	public void Dispose ()
	{
		Setup (null, null, null);
		// The list is a copy because disposing a form removes it from OpenForms during the loop.
		foreach (var form in Application.OpenForms.Cast<Form> ().ToList ()) {
			form.Dispose ();
		}
		Directory.Delete (mFolder, true);
	}

	/// <summary>
	/// Sets the registry value and the folder variables that Load looks in; null leaves one out.
	/// </summary>
	static void Setup (string registryPath, string programFiles, string programFilesX86)
	{
		// Passing false means no exception when the key is absent.
		Registry.CurrentUser.DeleteSubKeyTree (GlobalKey, false);
		if (registryPath != null) {
			Registry.CurrentUser.CreateSubKey (GlobalKey).SetValue ("Path", registryPath);
		}
		// Setting a variable to null removes it from the process environment.
		Environment.SetEnvironmentVariable ("ProgramFiles", programFiles);
		Environment.SetEnvironmentVariable ("ProgramFiles(x86)", programFilesX86);
	}

	static Form ViewerWindow ()
	{
		// Single throws on zero or several forms, so a window left over from another test would
		// fail here.
		return Application.OpenForms.Cast<Form> ().Single ();
	}

	[Fact]
	public void Load_FindsViewerThroughRegistry_AndHandsItFileTitleAndIcon ()
	{
		// Both folder variables point at mFolder, which holds no viewer, so success can only come
		// from the registry path.
		Setup (StubViewer, mFolder, mFolder);
		var icon = SystemIcons.Question;
		var client = new HelpViewerEmbeddedClient ("Test Help", icon);
		client.Load (mHelpFile);
		client.HelpSystem.ShowHelp ();
		var window = ViewerWindow ();
		Assert.Equal ("Test Help", window.Text);
		Assert.Same (icon, window.Icon);
		Assert.Equal (mHelpFile, window.Controls[0].Text);
		// Loads that the resolve handler can't serve go on to the program's own handler: an explicit
		// one, and one by an assembly, from a file or from bytes, whose reference is missing.
		var gone = Path.Combine (Directory.CreateDirectory (Path.Combine (mFolder, "Gone")).FullName, "Gone.dll");
		var requesterFile = Path.Combine (mFolder, "Requester.dll");
		var compiler = new CSharpCodeProvider ();
		compiler.CompileAssemblyFromSource (new CompilerParameters { OutputAssembly = gone }, "public class Gone { }");
		compiler.CompileAssemblyFromSource (new CompilerParameters (new[] { gone }, requesterFile), "public class Requester { public static object Make () { return new Gone (); } }");
		// The null entry stands for the direct Assembly.Load below, which has no requesting
		// assembly.
		var requesters = new[] { null, Assembly.LoadFrom (requesterFile), Assembly.Load (File.ReadAllBytes (requesterFile)) };
		var asked = new List<Assembly> ();
		ResolveEventHandler programHandler = (sender, e) => { asked.Add (e.RequestingAssembly); return null; };
		AppDomain.CurrentDomain.AssemblyResolve += programHandler;
		// The program handler returns null, so the load fails with FileNotFoundException.
		Assert.Throws<FileNotFoundException> (() => Assembly.Load ("Gone, Version=0.0.0.0"));
		foreach (var requester in requesters.Skip (1)) {
			// Gone.dll sits in a subfolder, so it is not found beside Requester.dll. Invoke wraps
			// the resulting load failure in TargetInvocationException.
			Assert.Throws<TargetInvocationException> (() => requester.GetType ("Requester").GetMethod ("Make").Invoke (null, null));
		}
		AppDomain.CurrentDomain.AssemblyResolve -= programHandler;
		// Distinct allows one load to ask more than once. The comparison also checks the order:
		// null, then the file load, then the bytes load.
		Assert.Equal (requesters, asked.Distinct ());
	}

	[Fact]
	public void Load_FallsBackToProgramFiles_ThenProgramFilesX86 ()
	{
		var missingViewer = Path.Combine (mFolder, "HelpViewer.exe");
		// The second case shows that a registry path whose file is missing falls through to
		// ProgramFiles. The third leaves only ProgramFiles(x86) valid.
		foreach (var setup in new Action[] {
			() => Setup (null, StubProgramFiles, mFolder),
			() => Setup (missingViewer, StubProgramFiles, mFolder),
			() => Setup (null, mFolder, StubProgramFiles) }) {
			setup ();
			var client = new HelpViewerEmbeddedClient ();
			client.Load (mHelpFile);
			Assert.NotNull (client.HelpSystem);
		}
	}

	[Fact]
	public void Load_RefusesMissingFile_MissingViewer_AndViewerWithoutComponent ()
	{
		var client = new HelpViewerEmbeddedClient ();
		var missingFile = Path.Combine (mFolder, "Missing.mchelp");
		Assert.Equal ("Help Viewer: Helpsystem does not exist: " + missingFile,
			Assert.Throws<ArgumentException> (() => client.Load (missingFile)).Message);
		// Only the constructor's reset applies here, so no location is set.
		Assert.Equal ("Help Viewer: Failed to locate TorbeTra Help Viewer (is it installed?)",
			Assert.Throws<ArgumentException> (() => client.Load (mHelpFile)).Message);
		var viewer = Path.Combine (mFolder, "HelpViewer.exe");
		File.WriteAllText (viewer, "");
		// The registry viewer exists, so the client uses its folder and fails on the missing kit
		// assembly, even though ProgramFiles also points at the stub.
		Setup (viewer, StubProgramFiles, null);
		Assert.Equal ("Help Viewer: assembly " + mFolder + "\\B3.HelpViewerKit.dll does not exist",
			Assert.Throws<ArgumentException> (() => client.Load (mHelpFile)).Message);
	}

	[Fact]
	public void TryLoad_IsFalseOnFailure_AndTrueWithHelpSystemSet ()
	{
		Setup (null, StubProgramFiles, null);
		var client = new HelpViewerEmbeddedClient ();
		Assert.False (client.TryLoad (Path.Combine (mFolder, "Missing.mchelp")));
		// A failed TryLoad leaves HelpSystem null rather than partly set.
		Assert.Null (client.HelpSystem);
		Assert.True (client.TryLoad (mHelpFile));
		Assert.NotNull (client.HelpSystem);
	}

	class CallerForm : Form, ICSHIDProvider
	{
		public string HelpSystemCSHID { get { return "Caller_Topic"; } }
		/// <summary>
		/// Raises HelpRequested directly, as F1 would, without showing the form.
		/// </summary>
		public void PressF1 () { OnHelpRequested (new HelpEventArgs (Point.Empty)); }
	}

	[Fact]
	public void LoadedHelpSystem_ShowsTopicThatCallerFormSupplies ()
	{
		Setup (null, StubProgramFiles, null);
		var client = new HelpViewerEmbeddedClient ();
		client.Load (mHelpFile);
		using (var form = new CallerForm ()) {
			client.HelpSystem.EnableHelpButton (form);
			Assert.True (form.HelpButton);
			form.PressF1 ();
		}
		// The caller form is already disposed, but the viewer window stays open and keeps the
		// topic text.
		Assert.Equal (mHelpFile + "\nTopic: Caller_Topic", ViewerWindow ().Controls[0].Text);
	}
}
