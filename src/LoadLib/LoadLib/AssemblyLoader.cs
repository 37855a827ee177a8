using System;

namespace PluginLoadLibrary.Utilities
{
	/// <summary>
	/// <see cref="System.Reflection.Assembly"/>を生成する為のヘルパークラス
	/// </summary>
	public static class AssemblyLoader
	{
		/// <summary>
		/// 指定したdll（Dynamic-link Library）ファイルから<see cref="System.Reflection.Assembly"/>を生成する。
		/// </summary>
		/// <param name="dllFilePath">
		/// dllファイルの絶対ファイルパス。
		/// </param>
		/// <returns>引数<paramref name="dllFilePath"/>から生成された<see cref="System.Reflection.Assembly"/>のインスタンス</returns>
		/// <exception cref="UnauthorizedAccessException">
		/// 指定されたファイルのためのファイルシステム アクセス許可が必要です。
		/// </exception>
		/// <exception cref="System.IO.FileNotFoundException">
		/// <paramref name="dllFilePath" />で指定されたファイル、またはそのディレクトリが見つからなかったか、
		/// アセンブリのマニフェストで指定されているファイルをロードできませんでした。 
		/// </exception>
		/// <exception cref="BadImageFormatException">
		/// <paramref name="dllFilePath" />が有効なアセンブリではありません。 
		/// </exception>
		public static System.Reflection.Assembly LoadAssemblyFromDLLFile(string dllFilePath)
		{
			// Each call goes straight to Assembly.LoadFrom, so its exceptions reach the caller
			// unchanged; nothing here catches, wraps or checks the path beforehand.
			return System.Reflection.Assembly.LoadFrom(dllFilePath);
		}
	}
}
