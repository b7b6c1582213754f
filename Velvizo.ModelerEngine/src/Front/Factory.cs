/*
 * Gives callers their entry points into the modeler engine. Static helpers open a logged-in
 * Service session and hand out one shared Installer. A Factory instance is bound to a single
 * Service, and its methods each build a new command for solution, domain, table, module, form,
 * code, style, image and import/export work. Factory methods only construct commands and do not
 * run them; ExecuteAndCatch is the place where a command is passed to Service to be executed.
 * Installer wraps the Install and Uninstall commands and keeps the setup info read from
 * Transport.Settings until one of them runs.
 */
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Commands.Code;
using Velvizo.ModelerEngine.Commands.Domains;
using Velvizo.ModelerEngine.Commands.Forms;
using Velvizo.ModelerEngine.Commands.Images;
using Velvizo.ModelerEngine.Commands.Master;
using Velvizo.ModelerEngine.Commands.Modules;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Commands.Styles;
using Velvizo.ModelerEngine.Commands.Tables;
using Velvizo.ModelerEngine.Commands.Transport;
using Velvizo.ModelerEngine.Node;
using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Front
{
	#region Factory

	/// <summary>
	/// Instances are created only inside this assembly, through the internal constructor, so
	/// outside code gets one already bound to a session.
	/// </summary>
	public sealed class Factory
	{
		/// <summary>
		/// The session that every instance-level command method passes to the command it
		/// constructs.
		/// </summary>
		private readonly Service _service;
		/// <summary>
		/// Shared by all Factory instances; it is filled on the first GetInstaller call and reused
		/// from then on.
		/// </summary>
		private static IInstaller _installer;
		internal Factory(Service service)
		{
			_service = service;
		}

		#region Public static members

		/// <summary>
		/// Does not execute the command itself; it forwards the command to
		/// Service.ExecuteDebugInternal. Installer.Uninstall runs its command through this method.
		/// </summary>
		public static void ExecuteAndCatch(ICommand cmd)
		{
			Service.ExecuteDebugInternal(cmd);
		}
		/// <summary>
		/// Only the node given on the first call is used; later calls return the cached Installer
		/// and ignore their node argument.
		/// </summary>
		public static IInstaller GetInstaller(IPlatformNode node)
		{
			if (_installer == null)
			{
				_installer = new Installer(node);
			}
			return _installer;
		}
		/// <summary>
		/// Returns the new Service only if Login succeeds, and null otherwise; errorMessage holds
		/// whatever Login produced in either case.
		/// </summary>
		public static IService OpenSession(IPlatformNode node, out string errorMessage)
		{
			Service service = new Service(node);
			if (service.Login(out errorMessage))
			{
				return service;
			}
			return null;
		}

		#endregion

		#region Master commands

		/// <summary>
		/// Each method here returns a new command on every call, so command objects are not shared
		/// between calls.
		/// </summary>
		public ListSolutions ListSolutions()
		{
			return new ListSolutions(_service);
		}
		public CreateSolution CreateSolution()
		{
			return new CreateSolution(_service);
		}
		public ModifySolution ModifySolution()
		{
			return new ModifySolution(_service);
		}
		public DropSolution DropSolution()
		{
			return new DropSolution(_service);
		}
		public CreateEnvironment CreateEnvironment()
		{
			return new CreateEnvironment(_service);
		}
		public ModifyEnvironment ModifyEnvironment()
		{
			return new ModifyEnvironment(_service);
		}
		public DropEnvironment DropEnvironment()
		{
			return new DropEnvironment(_service);
		}
		public ListEnvironments ListEnvironments()
		{
			return new ListEnvironments(_service);
		}
		public GetEnvironmentInfo GetEnvironmentInfo()
		{
			return new GetEnvironmentInfo(_service);
		}
		public RenameEnvironment RenameEnvironment()
		{
			return new RenameEnvironment(_service);
		}

		#endregion

		#region Transport commands

		/// <summary>
		/// The static transport methods take a node or nothing at all, so they can be used without
		/// a Factory instance or its Service.
		/// </summary>
		public static GrantAccess GrantAccess(IPlatformNode node)
		{
			return new GrantAccess(node);
		}
		public DatabaseImpact DatabaseImpact()
		{
			return new DatabaseImpact(_service);
		}
		public static ListAdapters ListAdapters(IPlatformNode node)
		{
			return new ListAdapters(node);
		}
		/// <summary>
		/// Built with no session and no node.
		/// </summary>
		public static CheckUpdates CheckUpdates()
		{
			return new CheckUpdates();
		}
		public static UsageBeacon UsageBeacon(UsageBeaconType type)
		{
			return new UsageBeacon(type);
		}

		#endregion

		#region Solution commands

		public ReadPreference ReadPreference()
		{
			return new ReadPreference(_service);
		}
		/// <summary>
		/// The method name and the returned type differ: WritePreference returns a SavePreference.
		/// </summary>
		public SavePreference WritePreference()
		{
			return new SavePreference(_service);
		}
		public CreatePackage CreatePackage()
		{
			return new CreatePackage(_service);
		}
		public ModifyPackage ModifyPackage()
		{
			return new ModifyPackage(_service);
		}
		public RenamePackage RenamePackage()
		{
			return new RenamePackage(_service);
		}
		public DropPackage DropPackage()
		{
			return new DropPackage(_service);
		}
		public ListPackages ListPackages()
		{
			return new ListPackages(_service);
		}
		public GetPackageInfo GetPackageInfo()
		{
			return new GetPackageInfo(_service);
		}
		public LoadModelTree LoadModelTree()
		{
			return new LoadModelTree(_service);
		}
		public SaveExpandedNodes SaveExpandedNodes()
		{
			return new SaveExpandedNodes(_service);
		}
		public CreateFolder CreateFolder()
		{
			return new CreateFolder(_service);
		}
		public MoveObject MoveObject()
		{
			return new MoveObject(_service);
		}
		public ModifyObject ModifyObject()
		{
			return new ModifyObject(_service);
		}
		public RenameObject RenameObject()
		{
			return new RenameObject(_service);
		}
		public DropObject DropObject()
		{
			return new DropObject(_service);
		}
		public ListObjects ListObjects()
		{
			return new ListObjects(_service);
		}
		public GetObjectInfo GetObjectInfo()
		{
			return new GetObjectInfo(_service);
		}
		public GetObjectNames GetObjectNames()
		{
			return new GetObjectNames(_service);
		}
		public SearchByName SearchByName()
		{
			return new SearchByName(_service);
		}
		public DropObjects DropObjects()
		{
			return new DropObjects(_service);
		}
		public BuildSelectionList BuildSelectionList()
		{
			return new BuildSelectionList(_service);
		}
		public IsNameAvailable IsNameAvailable()
		{
			return new IsNameAvailable(_service);
		}

		#endregion

		#region Domain commands

		public CreateDomain CreateDomain()
		{
			return new CreateDomain(_service);
		}
		public ModifyDomain ModifyDomain()
		{
			return new ModifyDomain(_service);
		}
		public ListDomains ListDomains()
		{
			return new ListDomains(_service);
		}

		#endregion

		#region Table commands

		public CreateTable CreateTable()
		{
			return new CreateTable(_service);
		}
		public ModifyTable ModifyTable()
		{
			return new ModifyTable(_service);
		}
		public ListInboundForeignKeys ListInboundForeignKeys()
		{
			return new ListInboundForeignKeys(_service);
		}
		public SearchTables SearchTables()
		{
			return new SearchTables(_service);
		}

		#endregion

		#region Module commands

		/// <summary>
		/// The method name and the returned type differ: CreateModule returns a CreateBlankModule.
		/// </summary>
		public CreateBlankModule CreateModule()
		{
			return new CreateBlankModule(_service);
		}
		public ModifyModule ModifyModule()
		{
			return new ModifyModule(_service);
		}
		/// <summary>
		/// The type name is qualified so that LoadModule, and Compile below, are taken from the
		/// Commands.Solution namespace.
		/// </summary>
		public Commands.Solution.LoadModule LoadModule()
		{
			return new Commands.Solution.LoadModule(_service);
		}
		public GetModuleErrors GetModuleErrors()
		{
			return new GetModuleErrors(_service);
		}
		public Commands.Solution.Compile Compile()
		{
			return new Commands.Solution.Compile(_service);
		}

		#endregion

		#region Form commands

		public ListMainPrograms ListMainPrograms()
		{
			return new ListMainPrograms(_service);
		}
		public BuildFormRunner BuildFormRunner()
		{
			return new BuildFormRunner(_service);
		}
		/// <summary>
		/// Static and bound to a node instead of a Service, unlike the other form commands.
		/// </summary>
		public static BuildStandaloneRunner BuildStandaloneRunner(IPlatformNode node)
		{
			return new BuildStandaloneRunner(node);
		}

		#endregion

		#region Code commands

		public BuildAutocompleteList BuildAutocompleteList()
		{
			return new BuildAutocompleteList(_service);
		}
		/// <summary>
		/// LoadCallTooltip returns the Commands.Code.LoadTooltip type.
		/// </summary>
		public LoadTooltip LoadCallTooltip()
		{
			return new Commands.Code.LoadTooltip(_service);
		}
		public LoadCompiledObject LoadCompiledObject()
		{
			return new LoadCompiledObject(_service);
		}
		/// <summary>
		/// The method name and the returned type differ: GetCompiledTimestamp returns a
		/// GetCompileTimestamp.
		/// </summary>
		public GetCompileTimestamp GetCompiledTimestamp()
		{
			return new GetCompileTimestamp(_service);
		}
		/// <summary>
		/// FormatCode, FormatDocument and ReplaceOpen are instance methods, but the commands they
		/// build take no Service.
		/// </summary>
		public FormatCode FormatCode()
		{
			return new FormatCode();
		}
		public FormatDocument FormatDocument()
		{
			return new FormatDocument();
		}
		/// <summary>
		/// Static, and the command is built without a Service.
		/// </summary>
		public static SearchDocument SearchDocument()
		{
			return new SearchDocument();
		}
		public SearchCodeCommand SearchCode()
		{
			return new SearchCodeCommand(_service);
		}
		public ReplaceOpenCommand ReplaceOpen()
		{
			return new ReplaceOpenCommand();
		}
		public ReplaceClosedCommand ReplaceClosed()
		{
			return new ReplaceClosedCommand(_service);
		}

		#endregion

		#region Style commands

		public CreateStyle CreateStyle()
		{
			return new CreateStyle(_service);
		}
		public ModifyStyle ModifyStyle()
		{
			return new ModifyStyle(_service);
		}
		public LoadStyle LoadStyle()
		{
			return new LoadStyle(_service);
		}
		public LoadStylePreview LoadStylePreview()
		{
			return new LoadStylePreview(_service);
		}
		/// <summary>
		/// Static, and the command is built without a Service.
		/// </summary>
		public static ParseStyle ParseStyle()
		{
			return new ParseStyle();
		}

		#endregion

		#region Form commands

		public CreateForm CreateForm()
		{
			return new CreateForm(_service);
		}
		public LoadForm LoadForm()
		{
			return new LoadForm(_service);
		}
		public ModifyForm ModifyForm()
		{
			return new ModifyForm(_service);
		}
		public GetFormErrors GetFormErrors()
		{
			return new GetFormErrors(_service);
		}
		/// <summary>
		/// GetEventLineNumbers and ParseElementIds are constructed without the Service.
		/// </summary>
		public GetEventLineNumbers GetEventLineNumbers()
		{
			return new GetEventLineNumbers();
		}
		public ParseElementIds ParseElementIds()
		{
			return new ParseElementIds();
		}

		#endregion

		#region Image commands

		public CreateImageLib CreateImageLib()
		{
			return new CreateImageLib(_service);
		}
		public LoadImage LoadImage()
		{
			return new LoadImage(_service);
		}
		public LoadImageLibTree LoadImageLibTree()
		{
			return new LoadImageLibTree(_service);
		}
		public ModifyImageLib ModifyImageLib()
		{
			return new ModifyImageLib(_service);
		}
		public LoadImageLibList LoadImageLibList()
		{
			return new LoadImageLibList(_service);
		}
		public ResolveImageDescriptor ResolveImageDescriptor()
		{
			return new ResolveImageDescriptor(_service);
		}
		public ImportImage ImportImage()
		{
			return new ImportImage(_service);
		}
		public ResolveImage ResolveImage()
		{
			return new ResolveImage(_service);
		}

		#endregion

		#region Import and export commands

		/// <summary>
		/// These commands are constructed against the current session like the other instance
		/// methods.
		/// </summary>
		public ExportObjects ExportObjects()
		{
			return new ExportObjects(_service);
		}
		public ImportObjects ImportObjects()
		{
			return new ImportObjects(_service);
		}
		public ListPackageObjects ListPackageObjects()
		{
			return new ListPackageObjects(_service);
		}
		public ListDependencies ListDependencies()
		{
			return new ListDependencies(_service);
		}

		#endregion
	}

	#endregion

	#region Installer

	/// <summary>
	/// Reached only through Factory.GetInstaller, which hands out a single shared instance.
	/// </summary>
	internal sealed class Installer : IInstaller
	{
		/// <summary>
		/// A lazy cache for GetInstallInfo; null means the info must be read again from
		/// Transport.Settings.
		/// </summary>
		private Transport.SetupInfo _info = null;
		private readonly IPlatformNode _node;
		internal Installer(IPlatformNode node)
		{
			_node = node;
		}
		public void ClearSettings()
		{
			Transport.Settings.Clear();
		}
		/// <summary>
		/// Reads Transport.Settings only when the cache is empty, so repeated calls return the same
		/// object until Install or Uninstall clears it.
		/// </summary>
		public Transport.SetupInfo GetInstallInfo()
		{
			if (_info == null)
			{
				_info = Transport.Settings.GetInfo();
			}
			return _info;
		}
		/// <summary>
		/// Each call creates a new adapter for the given adapter type on this node and returns the
		/// list of instances it reports.
		/// </summary>
		public List<string> GetLocalServerList(DatabaseAdapterType adapterId)
		{
			return DatabaseManager.CreateAdapter(_node, adapterId).GetInstalledInstances();
		}
		/// <summary>
		/// The error text is copied from the response whether the install succeeds or fails; the
		/// return value is Response.Success.
		/// </summary>
		public bool Install(bool newInstance, Transport.SetupInfo info, out string errorMessage)
		{
			Commands.Master.Install cmd = new Commands.Master.Install(_node);
			// The request gets what ObjectSerializer.Clone returns for info, not the caller's info
			// object itself.
			cmd.Request.Info = Velvizo.Execution.Persistence.ObjectSerializer.Clone(info);
			// A true newInstance selects CreateNew; false selects ConnectExisting.
			if (newInstance)
			{
				cmd.Request.Option = Commands.Master.Install.InstallOption.CreateNew;
			}
			else
			{
				cmd.Request.Option = Commands.Master.Install.InstallOption.ConnectExisting;
			}
			// Install runs through Service.ExecuteAndCatchInternal, while Uninstall goes through
			// Factory.ExecuteAndCatch.
			Service.ExecuteAndCatchInternal(cmd);
			// Clears the cache so that the next GetInstallInfo call reads the settings as they are
			// after the install.
			_info = null;
			errorMessage = cmd.Response.UserErrorMessage;
			return cmd.Response.Success;
		}
		public bool Uninstall(out string errorMessage)
		{
			// An out parameter must be assigned on every path, so it starts empty and is
			// overwritten only when the command reports failure.
			errorMessage = "";
			Commands.Master.Uninstall cmd = new Commands.Master.Uninstall(_node);
			Factory.ExecuteAndCatch(cmd);
			// Clears the cache so that GetInstallInfo reloads the settings after the uninstall.
			_info = null;
			if (!cmd.Response.Success)
			{
				errorMessage = cmd.Response.UserErrorMessage;
			}
			return cmd.Response.Success;
		}
	}

	#endregion
}
