/*
 * Gives a tooltip's text in two forms, a detail and a summary, either as fixed strings or computed
 * from an item on each call.
 */
using UnityEngine;
using Zen.Lib;

namespace SyleMex.Section;

/// <summary>
/// A tooltip's two texts: the full detail and the compact summary.
/// </summary>
internal interface ITooltipData
{
	string Detail();
	string Summary();
}

internal class TooltipData: ITooltipData
{
	private string _detail;
	private string _summary;

	public TooltipData(string detail, string summary) => (_detail, _summary) = (detail, summary);
	public string Detail() => _detail;
	public string Summary() => _summary;
}

internal class TooltipDataItem: ITooltipData
{
	public ItemDrop.ItemData Item { get; }
	private readonly bool _isCraftPanel;
	private readonly int _amount;

	/// <summary>
	/// A non-negative amount wins; otherwise the crafting panel uses the item's craft amount, and
	/// everywhere else the value is -1. E.g. amount 5 gives 5, while the default -1 on the craft
	/// panel gives GetCraftAmount().
	/// </summary>
	private int StackOverride => _amount >= 0 ? _amount : _isCraftPanel ? Item.GetCraftAmount() : -1;
	
	public TooltipDataItem(ItemDrop.ItemData item, bool isCraftPanel, int amount = -1)
	{
		Item = item;
		_isCraftPanel = isCraftPanel;
		_amount = amount;
	}

	/// <summary>
	/// The crafting panel gets the crafting tooltip, and other panels get the plain item tooltip.
	/// </summary>
	public string Detail() => _isCraftPanel ? Item!.GetTooltipCrafting(StackOverride) : Item!.GetTooltip(StackOverride);
	public string Summary() => TooltipSummary.GetTooltipSummary(Item!, StackOverride);
}
