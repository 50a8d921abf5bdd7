using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using App.Views;
using CyviTra.Servers.Common;
using wa;

namespace App.Views2;

public class MarketingPanel : UserControl
{
	private MarketingData marketingData;

	public static readonly RoutedEvent<RoutedEventArgs> DismissRequested = RoutedEvent.Register<ColorPickerDialog2, RoutedEventArgs>(ResourceKeys.qP(), RoutingStrategies.Bubble);

	public void AddDismissRequested(EventHandler<RoutedEventArgs> handler)
	{
		AddHandler<RoutedEventArgs>(DismissRequested, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
	}

	public void RemoveDismissRequested(EventHandler<RoutedEventArgs> handler)
	{
		RemoveHandler<RoutedEventArgs>(DismissRequested, handler);
	}

	public MarketingData GetMarketingData()
	{
		return marketingData;
	}

	public void SetMarketingData(MarketingData value)
	{
		marketingData = value;
		UpdateMessages();
	}

	public bool GetVisitButtonVisible()
	{
		return visitButton.IsVisible;
	}

	public void SetVisitButtonVisible(bool value)
	{
		visitButton.IsVisible = value;
	}

	public bool GetDismissButtonVisible()
	{
		return dismissButton.IsVisible;
	}

	public void SetDismissButtonVisible(bool value)
	{
		dismissButton.IsVisible = value;
	}

	public bool GetPrimaryMessageVisible()
	{
		return primaryMessage.IsVisible;
	}

	public void SetPrimaryMessageVisible(bool value)
	{
		primaryMessage.IsVisible = value;
		secondaryMessage.IsVisible = !value;
	}

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
	internal TextBlock primaryMessage;

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
	internal TextBlock secondaryMessage;

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
	internal Button visitButton;

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
	internal Button dismissButton;

	public MarketingPanel()
	{
		InitializeComponent();
	}

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
	[ExcludeFromCodeCoverage]
	public void InitializeComponent(bool loadXaml = true)
	{
		if (loadXaml)
		{
			BuildLayout();
		}
		INameScope nameScope = this.FindNameScope();
		primaryMessage = ((nameScope != null) ? nameScope.Find<TextBlock>(ResourceKeys.qO()) : null);
		secondaryMessage = ((nameScope != null) ? nameScope.Find<TextBlock>(ResourceKeys.qo()) : null);
		visitButton = ((nameScope != null) ? nameScope.Find<Button>(ResourceKeys.CQ()) : null);
		dismissButton = ((nameScope != null) ? nameScope.Find<Button>(ResourceKeys.Cq()) : null);
	}

	private void BuildLayout()
	{
		NameScope nameScope = new NameScope();

		Grid grid = new Grid();
		grid.ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Pixel));
		grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
		grid.ColumnDefinitions.Add(new ColumnDefinition(100, GridUnitType.Pixel));
		grid.ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Pixel));
		grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
		grid.ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Pixel));
		grid.RowDefinitions.Add(new RowDefinition(40, GridUnitType.Pixel));
		Content = grid;

		Border background = new Border();
		Grid.SetColumnSpan(background, 6);
		if (FindStaticResource(ResourceKeys.o()) is CornerRadius cornerRadius)
		{
			background.CornerRadius = cornerRadius;
		}
		LinearGradientBrush gradient = new LinearGradientBrush
		{
			StartPoint = new RelativePoint(-3, -2, RelativeUnit.Relative),
			EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative)
		};
		gradient.GradientStops.Add(CreateGradientStop(ResourceKeys.ab(), 0));
		gradient.GradientStops.Add(CreateGradientStop(ResourceKeys.U(), 1));
		background.Background = gradient;
		grid.Children.Add(background);

		TextBlock primary = new TextBlock
		{
			Name = ResourceKeys.qO(),
			Text = ResourceKeys.qQ(),
			HorizontalAlignment = HorizontalAlignment.Center,
			IsVisible = false
		};
		Grid.SetColumnSpan(primary, 6);
		grid.Children.Add(primary);
		nameScope.Register(ResourceKeys.qO(), primary);

		TextBlock secondary = new TextBlock
		{
			Name = ResourceKeys.qo(),
			Text = ResourceKeys.qQ(),
			HorizontalAlignment = HorizontalAlignment.Center
		};
		Grid.SetColumn(secondary, 1);
		grid.Children.Add(secondary);
		nameScope.Register(ResourceKeys.qo(), secondary);

		Button visit = new Button
		{
			Name = ResourceKeys.CQ(),
			Width = 90,
			Height = 30,
			Content = ResourceKeys.cp()
		};
		Grid.SetColumn(visit, 2);
		if (FindStaticResource(ResourceKeys.cQ()) is ControlTheme visitTheme)
		{
			visit.Theme = visitTheme;
		}
		visit.Click += OnVisitClick;
		ToolTip.SetTip(visit, FindStaticResource(ResourceKeys.qq()));
		grid.Children.Add(visit);
		nameScope.Register(ResourceKeys.CQ(), visit);

		Button dismiss = new Button
		{
			Name = ResourceKeys.Cq(),
			Width = 12,
			Height = 12
		};
		Grid.SetColumn(dismiss, 4);
		dismiss.Classes.Add(ResourceKeys.CW());
		dismiss.Click += OnDismissClick;
		dismiss.OpacityMask = new ImageBrush
		{
			Source = LoadBitmap(ResourceKeys.Cw())
		};
		grid.Children.Add(dismiss);
		nameScope.Register(ResourceKeys.Cq(), dismiss);

		NameScope.SetNameScope(this, nameScope);
		nameScope.Complete();
	}

	private static object FindStaticResource(string key)
	{
		return Application.Current?.FindResource(key);
	}

	private static GradientStop CreateGradientStop(string colorKey, double offset)
	{
		GradientStop stop = new GradientStop
		{
			Offset = offset
		};
		if (FindStaticResource(colorKey) is Color color)
		{
			stop.Color = color;
		}
		return stop;
	}

	private static Bitmap LoadBitmap(string path)
	{
		return new Bitmap(AssetLoader.Open(new Uri(path, UriKind.RelativeOrAbsolute), new Uri(ResourceKeys.qp())));
	}

	private void UpdateMessages()
	{
		secondaryMessage.Text = marketingData?.LongMessage;
		primaryMessage.Text = marketingData?.LongMessage;
	}

	private void OnVisitClick(object? sender, RoutedEventArgs e)
	{
		ProcessHelper.StartProcess(GetMarketingData().URL, ResourceKeys.a());
		MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.qN(), 1, true, true, false));
	}

	private void OnDismissClick(object? sender, RoutedEventArgs e)
	{
		MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.qn(), 1, true, true, false));
		this.RaiseEvent(new RoutedEventArgs(DismissRequested));
	}
}
