/*
 * Defines the image kinds a grid item can use and a bindable grid item whose select command only
 * writes a debug trace.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using System.Diagnostics;
using ULauncher.Internal.Parser;
using ULauncher.Internal.UI;
using Point = Avalonia.Point;
using SD = System.Drawing;

namespace ULauncher.Models;

public enum DataGridItemImageType
{
	Text,
	Glyph,
	IconText,
	PathIcon,
	PathImage,
	Image,
	IconImage
}

/// <summary>
/// Represents an item in a selectable data grid view.
/// </summary>
public partial class DataGridItem : ObservableObject
{
	public DataGridItem()
	{
	}

	/// <summary>
	/// The CommunityToolkit generator turns this method into a SelectCommand property that views
	/// can bind to, which is why the class is partial.
	/// </summary>
	[RelayCommand]
	public void Select()
	{
		Debug.WriteLine("Select command executed on DataGridItem");
	}
}
