/// <summary>
/// Declares one read-only string property, HelpSystemCSHID, for implementing types to supply.
/// </summary>
public interface ICSHIDProvider
{
	string HelpSystemCSHID { get; }
} // ICSHIDProvider
