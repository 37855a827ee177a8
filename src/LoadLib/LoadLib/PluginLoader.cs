using PluginLoadLibrary.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginLoadLibrary
{
	/// <summary>
	/// 動的ロードによって生成されるプラグイン本体。
	/// </summary>
	/// <typeparam name="T">
	/// 生成されるプラグインにキャストされる際のクラス又はインターフェイスのタイプ。
	/// </typeparam>
	public static class PluginLoader<T>
	{
		/// <summary>
		/// <see cref="ResultOfNotExistPlugin"/>のデフォルト値。
		/// デフォルト値は<see cref="ResultOfNotExistPlugin.Throw"/>。
		/// </summary>
		const ResultOfNotExistPlugin RESOURCE_DEFAULT_resultOfNotExistPlugin = ResultOfNotExistPlugin.Throw;
		/// <summary>
		/// <see cref="NotExistPluginException"/>のメッセージ。
		/// </summary>
		const string RESOURCE_THROW_MESSAGE_NotExistPluginException = "処理中のSystem.Reflection.Assemblyにはインスタンス化可能なクラスが1つも存在しません。";

		#region CreatePluginsFromAssembly

		/// <summary>
		/// 指定したアセンブリから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="assembly">
		/// 処理に使用する<see cref="System.Reflection.Assembly"/>のインスタンス。
		/// </param>
		/// <param name="attribute">
		/// 処理中の任意のクラスが指定された<see cref="Attribute"/>を所持している場合にのみ、
		/// プラグインへのキャストを行います。
		/// <see langword="null"/>を指定するとフィルタリング処理を行いません。
		/// </param>
		/// <param name="resultOfNotExistPlugin">
		/// 処理中の<see cref="System.Reflection.Assembly"/>に有効なプラグインが存在しない場合の処理を指定します。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<paramref name="resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
		public static T[] CreatePluginsFromAssembly(System.Reflection.Assembly assembly, Type attribute, ResultOfNotExistPlugin resultOfNotExistPlugin)
		{
			// Plugins are collected in the order GetTypes returns the types, and that order
			// carries through to the returned array.
			List<T> plugins = new List<T>();

			// GetTypes runs outside the try block, so an assembly whose types cannot all be loaded
			// throws to the caller instead of being skipped type by type.
			foreach (var type in assembly.GetTypes())
			{
				//　1. 処理中のTypeがpublicなクラスであること
				//　2. 処理中のTypeは抽象クラスではないこと（インスタンス化が可能であること）
				//　3. 処理中のTypeが指定されたAttributeを所持していること
				if (type.IsClass && type.IsPublic && !type.IsAbstract && (attribute == null || type.GetCustomAttributes(attribute, false).Length > 0))
				{
					//　4. 処理中のTypeがTにキャスト可能かをチェックし、出来ない場合はスキップする
					if (typeof(T).IsAssignableFrom(type))
					{
						// Nested classes never pass the filter, because IsPublic is false for
						// nested types. The attribute check passes inherit as false, so an
						// attribute declared only on a base class does not count.
						try
						{
							//　Tへの変換を確実に成功させるために、通常の変換を行わず、
							//　Assemblyからインスタンスを生成するメソッドを経由しています
							T plugin = (T)assembly.CreateInstance(type.FullName, false);

							//　5. plugins配列に上記の処理で返った結果を格納する
							plugins.Add(plugin);
						}
						catch(Exception e)
						{
							//　6. 処理に失敗した場合は、次の処理にスキップする
							//　※ 現仕様上、「次の処理にスキップ」するメリットがないが、
							//　　 可読性と保守性を考慮して、処理を記述している
							continue;
						}
					}
				}
			}

			//　7. plugins.Countの値が0であった場合は、
			//　　 引数resultOfNotExistPluginの値に依存する処理を行う
			if (plugins.Count == 0)
			{
				// This is reached both when no type passed the filters and when every matching
				// type failed to construct; the two cases are not told apart.
				switch (resultOfNotExistPlugin)
				{
					case ResultOfNotExistPlugin.Throw:
						// The message is the same fixed text whatever the reason no plugin was
						// created.
						throw new NotExistPluginException(RESOURCE_THROW_MESSAGE_NotExistPluginException);
					case ResultOfNotExistPlugin.ZeroElementsArray:
						// Breaking out leads to ToArray on the empty list, which gives a
						// zero-length array.
						break;
					case ResultOfNotExistPlugin.Null:
						return null;
					// Any value outside the three defined members, for example a byte cast to the
					// enum, also ends up returning a zero-length array.
					default:
						break;
				}
			}

			// A new array and new plugin instances are produced on every call. Nothing is cached
			// between calls.
			return plugins.ToArray();
		}
		/// <summary>
		/// 指定したアセンブリから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="assembly">
		/// 処理に使用する<see cref="System.Reflection.Assembly"/>のインスタンス。
		/// </param>
		/// <param name="attribute">
		/// 処理中の任意のクラスが指定された<see cref="Attribute"/>を所持している場合にのみ、
		/// プラグインへのキャストを行います。
		/// <see langword="null"/>を指定するとフィルタリング処理を行いません。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<see cref="RESOURCE_DEFAULT_resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
		public static T[] CreatePluginsFromAssembly(System.Reflection.Assembly assembly, Type attribute)
		{
			// Uses the default Throw behaviour, so an assembly with no usable plugin raises
			// NotExistPluginException.
			return CreatePluginsFromAssembly(assembly, attribute, RESOURCE_DEFAULT_resultOfNotExistPlugin);
		}
		/// <summary>
		/// 指定したアセンブリから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="assembly">
		/// 処理に使用する<see cref="System.Reflection.Assembly"/>のインスタンス。
		/// </param>
		/// <param name="resultOfNotExistPlugin">
		/// 処理中の<see cref="System.Reflection.Assembly"/>に有効なプラグインが存在しない場合の処理を指定します。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<paramref name="resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
		public static T[] CreatePluginsFromAssembly(System.Reflection.Assembly assembly, ResultOfNotExistPlugin resultOfNotExistPlugin)
		{
			// A null attribute turns off attribute filtering, so every public concrete class
			// assignable to T is used.
			return CreatePluginsFromAssembly(assembly, null, resultOfNotExistPlugin);
		}
		/// <summary>
		/// 指定したアセンブリから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="assembly">
		/// 処理に使用する<see cref="System.Reflection.Assembly"/>のインスタンス。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<see cref="RESOURCE_DEFAULT_resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
		public static T[] CreatePluginsFromAssembly(System.Reflection.Assembly assembly)
		{
			return CreatePluginsFromAssembly(assembly, null, RESOURCE_DEFAULT_resultOfNotExistPlugin);
		}

		#endregion

		#region CreatePluginsFromDllFile

		/// <summary>
		/// 指定したdll（Dynamic-link Library）ファイルから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="dllFilePath">
		/// dllファイルの絶対ファイルパス。
		/// </param>
		/// <param name="attribute">
		/// 処理中の任意のクラスが指定された<see cref="Attribute"/>を所持している場合にのみ、
		/// プラグインへのキャストを行います。
		/// <see langword="null"/>を指定するとフィルタリング処理を行いません。
		/// </param>
		/// <param name="resultOfNotExistPlugin">
		/// 処理中の<see cref="System.Reflection.Assembly"/>に有効なプラグインが存在しない場合の処理を指定します。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<paramref name="resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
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
		public static T[] CreatePluginsFromDLLFile(string dllFilePath, Type attribute, ResultOfNotExistPlugin resultOfNotExistPlugin)
		{
			// Load errors surface before any type is examined, and NotExistPluginException can
			// only follow a successful load.
			return CreatePluginsFromAssembly(AssemblyLoader.LoadAssemblyFromDLLFile(dllFilePath), attribute, resultOfNotExistPlugin);
		}
		/// <summary>
		/// 指定したdll（Dynamic-link Library）ファイルから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="dllFilePath">
		/// dllファイルの絶対ファイルパス。
		/// </param>
		/// <param name="attribute">
		/// 処理中の任意のクラスが指定された<see cref="Attribute"/>を所持している場合にのみ、
		/// プラグインへのキャストを行います。
		/// <see langword="null"/>を指定するとフィルタリング処理を行いません。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<see cref="RESOURCE_DEFAULT_resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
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
		public static T[] CreatePluginsFromDLLFile(string dllFilePath, Type attribute)
		{
			return CreatePluginsFromAssembly(AssemblyLoader.LoadAssemblyFromDLLFile(dllFilePath), attribute, RESOURCE_DEFAULT_resultOfNotExistPlugin);
		}
		/// <summary>
		/// 指定したdll（Dynamic-link Library）ファイルから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="dllFilePath">
		/// dllファイルの絶対ファイルパス。
		/// </param>
		/// <param name="resultOfNotExistPlugin">
		/// 処理中の<see cref="System.Reflection.Assembly"/>に有効なプラグインが存在しない場合の処理を指定します。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<paramref name="resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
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
		public static T[] CreatePluginsFromDLLFile(string dllFilePath, ResultOfNotExistPlugin resultOfNotExistPlugin)
		{
			return CreatePluginsFromAssembly(AssemblyLoader.LoadAssemblyFromDLLFile(dllFilePath), null, resultOfNotExistPlugin);
		}
		/// <summary>
		/// 指定したdll（Dynamic-link Library）ファイルから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="dllFilePath">
		/// dllファイルの絶対ファイルパス。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、返却値の値は<see cref="RESOURCE_DEFAULT_resultOfNotExistPlugin"/>の指定に依存します。
		/// </returns>
		/// <exception cref="NotExistPluginException">処理中のアセンブリに有効なプラグインが存在しません。</exception>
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
		public static T[] CreatePluginsFromDLLFile(string dllFilePath)
		{
			return CreatePluginsFromAssembly(AssemblyLoader.LoadAssemblyFromDLLFile(dllFilePath), null, RESOURCE_DEFAULT_resultOfNotExistPlugin);
		}

		#endregion

		#region CreatePluginsFromDllFiles

		/// <summary>
		/// 指定したdll（Dynamic-link Library）ファイルから任意の<typeparamref name="T"/>をプラグインとして生成します。
		/// 返却される配列には、生成されたプラグインが格納されています。
		/// </summary>
		/// <param name="dllFilePaths">
		/// dllファイルの絶対ファイルパスが格納された配列。
		/// </param>
		/// <param name="attribute">
		/// 処理中の任意のクラスが指定された<see cref="Attribute"/>を所持している場合にのみ、
		/// プラグインへのキャストを行います。
		/// <see langword="null"/>を指定するとフィルタリング処理を行いません。
		/// </param>
		/// <param name="failedDllFilePaths">
		/// プラグインへのキャストに失敗した、
		/// もしくは処理中の<see cref="System.Reflection.Assembly"/>に有効なプラグインが存在しない場合の
		/// ファイルパスが格納される配列。
		/// </param>
		/// <returns>
		/// 生成されたプラグインが格納された配列。
		/// プラグインが1つも生成されなかった場合は、要素数が0である配列を返却します。
		/// </returns>
		public static T[] CreatePluginsFromDLLFiles(string[] dllFilePaths, Type attribute, out string[] failedDllFilePaths)
		{
			List<T> plugins = new List<T>();
			List<string> failedPaths = new List<string>();

			// A null array throws here, outside the try, and the out parameter is then never
			// assigned. A path listed twice is processed twice and yields a second set of
			// instances.
			foreach (var dllPath in dllFilePaths)
			{
				// The try covers both loading and instantiation, so one bad file is recorded as
				// failed and the remaining paths are still processed.
				try
				{
					// Asking for Null lets an empty assembly be recorded as failed through the
					// return value rather than through an exception.
					T[] dllPlugins = CreatePluginsFromDLLFile(dllPath, attribute, ResultOfNotExistPlugin.Null);

					//　プラグインがnullでないならば、pluginsに格納
					if (dllPlugins != null) 
						plugins.AddRange(dllPlugins);
					//　nullなら、プラグインの生成に失敗したファイル群として判定
					else
						failedPaths.Add(dllPath);

				}
				catch (Exception e)
				{
					//　例外が発生した場合は、プラグインの生成に失敗したファイル群として判定
					failedPaths.Add(dllPath);
				}
			}

			// Failed paths keep their input order. A null element in the input shows up here as a
			// null entry, because its load throws and is caught.
			failedDllFilePaths = failedPaths.ToArray();
			// Plugins from all files are concatenated in path order. When nothing succeeds, the
			// result is a zero-length array, never null.
			return plugins.ToArray();
		}
		/// <summary>
		/// Failures are collected but discarded, so the caller cannot tell which files produced
		/// nothing.
		/// </summary>
		public static T[] CreatePluginsFromDLLFiles(string[] dllFilePaths, Type attribute)
		{
			string[] failedDllFilePaths;
			return CreatePluginsFromDLLFiles(dllFilePaths, attribute, out failedDllFilePaths);
		}
		/// <summary>
		/// Same as the full overload with attribute filtering turned off.
		/// </summary>
		public static T[] CreatePluginsFromDLLFiles(string[] dllFilePaths, out string[] failedDllFilePaths)
		{
			return CreatePluginsFromDLLFiles(dllFilePaths, null, out failedDllFilePaths);
		}
		/// <summary>
		/// No filtering and no failure report; only the combined plugins are returned.
		/// </summary>
		public static T[] CreatePluginsFromDLLFiles(string[] dllFilePaths)
		{
			string[] failedDllFilePaths;
			return CreatePluginsFromDLLFiles(dllFilePaths, null, out failedDllFilePaths);
		}

		#endregion

	}

	/// <summary>
	/// <c>PluginLoader</c>の動的ロード処理において、処理したアセンブリにインスタンス化可能なクラスが存在しない場合にスローされる例外。
	/// </summary>
	public class NotExistPluginException : Exception
	{
		/// <summary>
		/// <c>PluginLoader</c>の動的ロード処理において、処理したアセンブリにインスタンス化可能なクラスが存在しない場合にスローされる例外の新しいインスタンスを初期化します。
		/// </summary>
		public NotExistPluginException()
			: base()
		{

		}
		/// <summary>
		/// 指定したエラー メッセージを使用して、<c>PluginLoader</c>の動的ロード処理において、
		/// 処理したアセンブリにインスタンス化可能なクラスが存在しない場合にスローされる例外の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージ。</param>
		public NotExistPluginException(string message)
			: base(message)
		{

		}
		/// <summary>
		/// <c>PluginLoader</c>の動的ロード処理において、
		/// 処理したアセンブリにインスタンス化可能なクラスが存在しない場合にスローされる例外の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージ。</param>
		/// <param name="innerException">内部例外。</param>
		public NotExistPluginException(string message, Exception innerException)
			: base(message, innerException)
		{

		}
		/// <summary>
		/// <c>PluginLoader</c>の動的ロード処理において、処理したアセンブリにインスタンス化可能なクラスが存在しない場合にスローされる例外の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="info">シリアル化されたオブジェクト データを保持する System.Runtime.Serialization.SerializationInfo。</param>
		/// <param name="context">転送元または転送先に関するコンテキスト情報。</param>
		public NotExistPluginException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{

		}
	}
}
