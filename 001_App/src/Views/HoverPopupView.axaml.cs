/*
 * Fills a hover pop-up with text sections and shows it at a given point inside a PopupMenu host
 * that the constructor creates. ShowAt runs a fixed sequence: apply content from ContentFactory,
 * hide empty sections, size the width to the measured text, open the host if it is closed, then
 * position it. Related-topic links are TextBlocks in TagPanel whose Tag holds the target key. A
 * click on one passes that key to ProcessHelper.StartProcess.
 */
using Avalonia.Controls;
using AvaloniaEdit;
using System;
using System.Linq;
using App.Model;
using App.Views;
using App.Views2;
using wa;

namespace Views;

/// <summary>
/// 利用情報を表示する個々の情報レイアウトコントロール
/// </summary>
public partial class HoverPopupView : UserControl
{
    #region Constants

    private const double MinimumTooltipWidth = 300;       // 情報ツールチップの幅の最小値
    private const double MaximumTooltipWidth = 1200;      // 情報ツールチップの最大幅

    #endregion // Constants

    #region Properties

    public PopupMenu Host;
    public Func<HighlightTheme> ContentFactory;

    #endregion // Properties

    #region Constructor

    /// <param name="contentFactory"></param>
    public HoverPopupView(Func<HighlightTheme> contentFactory)
    {
        ContentFactory = contentFactory;
        InitializeComponent();

        Host = new(this, false, false);
        // With no constraint adjustment, the popup is not slid or flipped to stay on screen. It
        // stays exactly where PositionAt puts it.
        Host.ContextPopup.PlacementConstraintAdjustment = Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.None;
    }

    #endregion // Constructor

    #region Private Methods

    private void ApplyContent(HighlightContext _, HighlightTheme theme)
    {

    }

    /// <summary>
    /// ツールチップの表示
    /// </summary>
    /// <param name="context"></param>
    /// <param name="position"></param>
    public void ShowAt(HighlightContext context, Avalonia.Point position)
    {
        ApplyContent(context, ContentFactory());

        UpdateGuide(context);
        // Visibility must be updated before FitWidth and before the host opens, so that sections
        // without text take no space when the popup is laid out.
        UpdateVisibility();
        FitWidth();

        // Show is called only when the host is closed. A repeated hover on an open popup only
        // moves and relayouts it.
        if (!Host.IsOpen())
        {
            Host.Show(null);
        }

        Host.PositionAt(position);

        UpdateLayout();
    }

    public void Hide()
    {
        Host?.Hide();
    }

    /// <summary>
    /// ツールチップを初期化
    /// </summary>
    private void ClearContent()
    {
        TitleEditor.Text = null;
        ExampleEditor.Text = null;
        SubtitleEditor.Text = null;
        NoteEditor.Text = null;
        FooterEditor.Text = null;

        TagPanel.Children.Clear();

        SubtitleEditor.IsVisible = false;
    }

    private void UpdateGuide(HighlightContext _)
    {
    }

    /// <summary>
    /// 値がある場合だけ対象の Border を表示する
    /// </summary>
    public void UpdateVisibility()
    {
        // A section counts as empty when its text is null or "". Whitespace-only text still shows.
        TitleEditor.IsVisible = !string.IsNullOrEmpty(TitleEditor.Text);
        ExampleEditor.IsVisible = !string.IsNullOrEmpty(ExampleEditor.Text);
        SubtitleEditor.IsVisible = !string.IsNullOrEmpty(SubtitleEditor.Text);
        NoteEditor.IsVisible = !string.IsNullOrEmpty(NoteEditor.Text);
        FooterEditor.IsVisible = !string.IsNullOrEmpty(FooterEditor.Text);

        // Topic links are added as children, so the panel is hidden whenever no link has been
        // added.
        TagPanel.IsVisible = TagPanel.Children.Count > 0;
    }

    /// <summary>
    /// 各項目の文字列の幅から情報ツールチップの幅を再計算する
    /// </summary>
    public void FitWidth()
    {
        // NoteEditor is not measured here, so a long note does not widen the popup.
        TextEditor[] textBlocks = [ExampleEditor, TitleEditor, FooterEditor, SubtitleEditor];

        // The running maximum starts at the minimum width, so narrower text can never shrink the
        // popup below 300.
        double tooltipWidth = MinimumTooltipWidth;

        foreach (var singleTextBlock in textBlocks)
        {
            var formattedText = new Avalonia.Media.FormattedText(
                singleTextBlock.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                Avalonia.Media.FlowDirection.LeftToRight,
                new Avalonia.Media.Typeface(singleTextBlock.FontFamily, Avalonia.Media.FontStyle.Normal, Avalonia.Media.FontWeight.Normal, Avalonia.Media.FontStretch.Normal),
                singleTextBlock.FontSize,
                singleTextBlock.Foreground
            );

            // Each text is measured as one unwrapped line, so the widest single string decides the
            // width.
            if (formattedText.Width > tooltipWidth)
            {
                tooltipWidth = formattedText.Width;
            }
        }

        // The 10 + 10 margins are added after the minimum is applied. A 500 wide text gives 520,
        // short text gives 320, and 1250 is capped to 1200.
        Width = Math.Min(MaximumTooltipWidth, tooltipWidth + ContentStack.Margin.Left + ContentStack.Margin.Right);
    }

    /// <summary>
    /// 関連情報のトピックを追加
    /// </summary>
    /// <param name="seeAlsoKey"></param>
    /// <param name="viewText"></param>
    private void AddSeeAlso(string seeAlsoKey, string viewText = null)
    {
        TextBlock textBlock = CreateTopicTextBlock();

        // When viewText is null, the default text set in CreateTopicTextBlock is kept.
        if (viewText != null)
        {
            textBlock.Text = viewText;
        }

        // The Tag carries the key that OnTopicPointerReleased reads on click.
        textBlock.Tag = seeAlsoKey;

        TagPanel.Children.Add(textBlock);
    }

    /// <summary>
    /// 関連情報のトピックのひとつ分をレイアウトするコントロールを作成
    /// </summary>
    /// <returns></returns>
    private TextBlock CreateTopicTextBlock()
    {
        // The resource must be a SolidColorBrush, or the cast throws.
        TextBlock retTextBlock = new TextBlock
        {
            Text = ResourceKeys.IX(),
            Foreground = (Avalonia.Media.SolidColorBrush)Avalonia.Application.Current.Resources[ResourceKeys.aJ()],
        };

        retTextBlock.PointerReleased += OnTopicPointerReleased;

        retTextBlock.Margin = new Avalonia.Thickness(0, 0, 0, 0);

        return retTextBlock;
    }

    /// <summary>
    /// 「関連情報」の各項目がクリックされた時に URL 表示リクエストを呼び出す
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTopicPointerReleased(object sender, Avalonia.Input.PointerReleasedEventArgs e)
    {
        // Senders that are not TextBlocks, or whose Tag is not a string, are ignored.
        if ((sender as TextBlock)?.Tag is not string target)
        {
            return;
        }

        ProcessHelper.StartProcess(target, ResourceKeys.a());
    }

    #endregion // Private Methods
}
