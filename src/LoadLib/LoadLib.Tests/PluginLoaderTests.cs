/*
 * Tests of loading plugins through PluginLoader<ITestPlugin> and AssemblyLoader, using this test
 * assembly as the plugin DLL, with the classes in TestPlugins.cs as plugins and non-plugins. The
 * library assembly serves as a DLL with no plugin, and a temporary text file as one that is not an
 * assembly. Each test either loads an assembly or creates plugins, then compares the created types
 * by name.
 */
using PluginLoadLibrary.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PluginLoadLibrary.Tests
{
	/// <summary>
	/// <see cref="PluginLoader{T}"/>と<see cref="AssemblyLoader"/>のテスト。
	/// </summary>
	public class PluginLoaderTests
	{
		/// <summary>
		/// テストプラグインを持つこのテストアセンブリのファイルパス。
		/// </summary>
		static readonly string PluginDllFilePath = typeof(ITestPlugin).Assembly.Location;
		/// <summary>
		/// <see cref="ITestPlugin"/>を1つも持たないライブラリ本体のファイルパス。
		/// </summary>
		static readonly string NoPluginDllFilePath = typeof(ResultOfNotExistPlugin).Assembly.Location;

		static Type[] TypesOf(ITestPlugin[] plugins)
		{
			// Sorting by type name makes the comparison independent of the order the loader
			// returns plugins in, so MarkedPlugin always comes before PublicPlugin.
			return plugins.Select(plugin => plugin.GetType()).OrderBy(type => type.Name).ToArray();
		}

		static string WriteNotAssemblyFile()
		{
			// A fresh GUID gives each call its own file in the temp directory, so tests never
			// share or overwrite one.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll");
			File.WriteAllText(path, "this is not an assembly");
			return path;
		}

		[Fact]
		public void LoadAssemblyFromDLLFile_LoadsTheAssemblyOfTheFile()
		{
			Assembly assembly = AssemblyLoader.LoadAssemblyFromDLLFile(PluginDllFilePath);

			Assert.Same(typeof(ITestPlugin).Assembly, assembly);
		}

		[Fact]
		public void LoadAssemblyFromDLLFile_PassesLoadErrorsToTheCaller()
		{
			string notAssemblyPath = WriteNotAssemblyFile();

			// Appending ".missing" gives a path that was never written, so the missing-file and
			// bad-format cases use different paths.
			Assert.Throws<FileNotFoundException>(() => AssemblyLoader.LoadAssemblyFromDLLFile(notAssemblyPath + ".missing"));
			Assert.Throws<BadImageFormatException>(() => AssemblyLoader.LoadAssemblyFromDLLFile(notAssemblyPath));
		}

		[Fact]
		public void CreatePluginsFromAssembly_CreatesOnlyPublicConcreteCreatableClassesOfT()
		{
			ITestPlugin[] plugins = PluginLoader<ITestPlugin>.CreatePluginsFromAssembly(typeof(ITestPlugin).Assembly);

			// InternalPlugin, AbstractPlugin, NoDefaultConstructorPlugin and NotAPlugin all carry
			// Marked, yet none of them is expected here.
			Assert.Equal(new[] { typeof(MarkedPlugin), typeof(PublicPlugin) }, TypesOf(plugins));
		}

		[Fact]
		public void CreatePluginsFromAssembly_WithAttribute_CreatesOnlyClassesThatCarryIt()
		{
			ITestPlugin[] plugins = PluginLoader<ITestPlugin>.CreatePluginsFromAssembly(typeof(ITestPlugin).Assembly, typeof(MarkedAttribute));

			Assert.Equal(new[] { typeof(MarkedPlugin) }, TypesOf(plugins));
		}

		[Fact]
		public void CreatePluginsFromAssembly_WithoutPlugin_AnswersAsResultOfNotExistPluginSays()
		{
			Assembly assembly = typeof(ResultOfNotExistPlugin).Assembly;

			// The ResultOfNotExistPlugin argument decides the no-plugin case: Throw raises this
			// exception, ZeroElementsArray returns an empty array and Null returns null.
			var exception = Assert.Throws<NotExistPluginException>(() => PluginLoader<ITestPlugin>.CreatePluginsFromAssembly(assembly, ResultOfNotExistPlugin.Throw));
			Assert.Equal("処理中のSystem.Reflection.Assemblyにはインスタンス化可能なクラスが1つも存在しません。", exception.Message);
			// Without that argument the overload behaves like Throw.
			Assert.Throws<NotExistPluginException>(() => PluginLoader<ITestPlugin>.CreatePluginsFromAssembly(assembly));
			Assert.Empty(PluginLoader<ITestPlugin>.CreatePluginsFromAssembly(assembly, ResultOfNotExistPlugin.ZeroElementsArray));
			Assert.Null(PluginLoader<ITestPlugin>.CreatePluginsFromAssembly(assembly, ResultOfNotExistPlugin.Null));
		}

		[Fact]
		public void CreatePluginsFromDLLFile_CreatesThePluginsOfTheFile()
		{
			ITestPlugin[] plugins = PluginLoader<ITestPlugin>.CreatePluginsFromDLLFile(PluginDllFilePath, typeof(MarkedAttribute), ResultOfNotExistPlugin.Throw);

			Assert.Equal(new[] { typeof(MarkedPlugin) }, TypesOf(plugins));
		}

		[Fact]
		public void CreatePluginsFromDLLFiles_CreatesThePluginsOfEveryFile()
		{
			string[] failedDllFilePaths;
			ITestPlugin[] plugins = PluginLoader<ITestPlugin>.CreatePluginsFromDLLFiles(new[] { PluginDllFilePath }, out failedDllFilePaths);

			Assert.Equal(new[] { typeof(MarkedPlugin), typeof(PublicPlugin) }, TypesOf(plugins));
			Assert.Empty(failedDllFilePaths);
		}

		[Fact]
		public void CreatePluginsFromDLLFiles_ListsFilesThatFailInsteadOfThrowing()
		{
			string notAssemblyPath = WriteNotAssemblyFile();
			string missingPath = notAssemblyPath + ".missing";
			string[] failedDllFilePaths;

			ITestPlugin[] plugins = PluginLoader<ITestPlugin>.CreatePluginsFromDLLFiles(
				new[] { notAssemblyPath, missingPath, NoPluginDllFilePath, PluginDllFilePath }, typeof(MarkedAttribute), out failedDllFilePaths);

			Assert.Equal(new[] { typeof(MarkedPlugin) }, TypesOf(plugins));
			// Failures are reported in input order, and the plugin-less library counts as a
			// failure just like the bad and missing files.
			Assert.Equal(new[] { notAssemblyPath, missingPath, NoPluginDllFilePath }, failedDllFilePaths);
		}
	}
}
