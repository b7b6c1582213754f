/*
 * Gathers the fixed names and values the UI and server code share: event names, navigation keys,
 * the data-gt-* HTML attribute names, underscore-prefixed registry keys, and product identity
 * strings such as the event source name, user name, license file name and download and
 * version-file locations.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI {
  /// <summary>
  /// These are const, so each value is copied into every assembly that uses it when that assembly
  /// is compiled; a change here takes effect in those assemblies only after they are rebuilt.
  /// </summary>
  public static class AttributeConstants {
    // events
    public const string OnLoad = "OnLoad";
    public const string OnAfterLoad = "OnAfterLoad";
    public const string OnParentMessage = "OnParentMessage";

    // navigation
    public const string Navigate = "navigate";
    public const string Link = "link";

    // autocomplete
    public const string DataAutocompleteEvent = "data-gt-autocomplete-event";
    public const string DataAutocompleteEnabled = "data-gt-autocomplete-enabled";
    public const string DataAutocompleteRestrict = "data-gt-autocomplete-restrict";

    public const string DataGtElement = "data-gt-element";

    // accept button
    public const string DataAcceptButton = "data-gt-acceptbutton";

    // server html attributes
    public const string DataGtPrefix = "data-gt-prefix";
    public const string DataCss = "data-gt-css";
    public const string DataGtClass = "data-gt-class";

    // element types
    public const string ElementComponent = "component";

    // custom registry keys
    public const string InitialDelta = "_initialDelta";

    public const string FileHeader = "_file";

    public const char LibraryImageSeparator = '-';

    public const string VelvizoSoftware = "Velvizo Software";

    /// <summary>
    /// Held as a string because a C# const cannot be of type Guid.
    /// </summary>
    public const string WebServerGuid = "28bf8ad4-bbd6-40fc-9aa2-26e78658f724";

    public const string EventSource = "Velvizo Web Server";

    public const string VelvizoUser = "velvizows";

    public const string DownloadUrl = "https://www.vendor.example/Site/Download";

    public const string VelvizoJS = "VelvizoClient.min.js";

    public const string FullProductName = "Velvizo Studio Community 2019";

    public const string CdnVersionFile = @"http://cdn.vendor.example/lastbuild_community.txt";

    public const string License = "Velvizo.Desktop.LicenseCommunity.rtf";
  }
}
