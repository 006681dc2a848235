using System.Drawing;
using System.Windows.Forms;

public interface IEmbeddedHelpSystem
{
	// Application object management functions
	void Startup ();
	/// <summary>
	/// The icon may be null when the client was built without one.
	/// </summary>
	void Load (string helpsystemFile, string title, Icon icon);
	/// <summary>
	/// Makes the embedded help viewer visible
	/// </summary>
	void ShowHelp ();
	/// <summary>
	/// Makes the embedded help viewer visible and navigates to the target topic
	/// </summary>
	void ShowTopic (string cshid);
	/// <summary>
	/// Loads the embedded viewer and navigates to the target topic, but leave the proxy invisible
	/// </summary>
	void LoadTopic (string cshid);
	void Search (string searchString);
	/// <summary>
	/// Searches within the topic given by the context-sensitive help identifier.
	/// </summary>
	void Search (string searchString, string cshid);
	void EmbeddedSearch (string searchString);

	bool EnableDynamicHelp { get; set; }
	bool EnableF1Help { get; set; }

	Control DynamicHelpPanel { get; set; }
	Control SearchPanel { get; set; }

	void EnableHelpButton (Form form);
}
