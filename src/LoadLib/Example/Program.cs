using System;

namespace PluginLoadLibrary.Example
{
	/// <summary>
	/// サンプルのプラグインが実装するインターフェイス。
	/// </summary>
	public interface IGreeting
	{
		/// <summary>
		/// 挨拶の文字列を返却します。
		/// </summary>
		/// <returns>挨拶の文字列。</returns>
		string Greet();
	}

	/// <summary>
	/// <see cref="IGreeting"/>を実装するサンプルのプラグイン。
	/// </summary>
	public class HelloGreeting : IGreeting
	{
		/// <summary>
		/// 挨拶の文字列を返却します。
		/// </summary>
		/// <returns>挨拶の文字列。</returns>
		public string Greet()
		{
			return "Hello from a plugin";
		}
	}

	/// <summary>
	/// 引数で指定したdllファイルから<see cref="IGreeting"/>のプラグインを生成し、その結果を表示するサンプル。
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// エントリポイント。
		/// </summary>
		/// <param name="args">dllファイルのファイルパス。</param>
		public static void Main(string[] args)
		{
			string[] failedDllFilePaths;
			// Each argument is taken as a dll file path, and files that yield no plugin come back
			// in failedDllFilePaths rather than stopping the run.
			IGreeting[] plugins = PluginLoader<IGreeting>.CreatePluginsFromDLLFiles(args, out failedDllFilePaths);

			foreach (var plugin in plugins)
				Console.WriteLine("plugin: " + plugin.GetType().Name + ": " + plugin.Greet());
			// Failures are printed after every created plugin has greeted.
			foreach (var failedDllFilePath in failedDllFilePaths)
				Console.WriteLine("failed: " + failedDllFilePath);
		}
	}
}
