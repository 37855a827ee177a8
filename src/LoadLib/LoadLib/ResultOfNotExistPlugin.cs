namespace PluginLoadLibrary
{
	/// <summary>
	/// <see cref="PluginLoader{T}"/>の実行時に<c>T</c>のインスタンスが存在しない場合の処理を指定する列挙体。
	/// </summary>
	public enum ResultOfNotExistPlugin : byte
	{
		/// <summary>
		/// <see cref="NotExistPluginException"/>をスローします。
		/// </summary>
		Throw,
		/// <summary>
		/// 要素数が0である配列を返却します。
		/// </summary>
		ZeroElementsArray,
		/// <summary>
		/// <see langword="null"/>を返却します。
		/// </summary>
		Null

	}
}
