using System;

namespace PluginLoadLibrary.Tests
{
	/// <summary>
	/// テストでプラグインとして生成される<c>T</c>。
	/// </summary>
	public interface ITestPlugin
	{
	}

	/// <summary>
	/// プラグインを絞り込む為の属性。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MarkedAttribute : Attribute
	{
	}

	/// <summary>
	/// 属性を持たないプラグイン。
	/// </summary>
	public class PublicPlugin : ITestPlugin
	{
	}

	/// <summary>
	/// <see cref="MarkedAttribute"/>を持つプラグイン。
	/// </summary>
	[Marked]
	public class MarkedPlugin : ITestPlugin
	{
	}

	/// <summary>
	/// publicではない為、プラグインにならないクラス。
	/// </summary>
	[Marked]
	internal class InternalPlugin : ITestPlugin
	{
	}

	/// <summary>
	/// 抽象クラスである為、プラグインにならないクラス。
	/// </summary>
	[Marked]
	public abstract class AbstractPlugin : ITestPlugin
	{
	}

	/// <summary>
	/// 引数なしのコンストラクタがなく生成できない為、プラグインにならないクラス。
	/// </summary>
	[Marked]
	public class NoDefaultConstructorPlugin : ITestPlugin
	{
		/// <summary>
		/// 引数を必要とするコンストラクタ。
		/// </summary>
		/// <param name="value">任意の値。</param>
		public NoDefaultConstructorPlugin(int value)
		{
		}
	}

	/// <summary>
	/// <see cref="ITestPlugin"/>を実装しない為、プラグインにならないクラス。
	/// </summary>
	[Marked]
	public class NotAPlugin
	{
	}
}
