// Stand-in for the GroupBox control of the GroupBox.Avalonia package (not served here):
// a HeaderedContentControl that shows its Header above its content inside a border.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace GroupBox.Avalonia.Controls;

public class GroupBox : HeaderedContentControl
{
    protected override Type StyleKeyOverride => typeof(GroupBox);

    public GroupBox()
    {
        BorderBrush = Brushes.Gray;
        BorderThickness = new Thickness(1);
        Template = new FuncControlTemplate<GroupBox>((box, scope) =>
        {
            var header = new ContentPresenter
            {
                Name = "PART_HeaderPresenter",
                Margin = new Thickness(6, 2),
                FontWeight = FontWeight.SemiBold,
                [!ContentPresenter.ContentProperty] = box[!HeaderProperty],
            };
            var content = new ContentPresenter
            {
                Name = "PART_ContentPresenter",
                Margin = new Thickness(4),
                [!ContentPresenter.ContentProperty] = box[!ContentProperty],
                [!ContentPresenter.HorizontalContentAlignmentProperty] = box[!HorizontalContentAlignmentProperty],
                [!ContentPresenter.VerticalContentAlignmentProperty] = box[!VerticalContentAlignmentProperty],
            };
            DockPanel.SetDock(header, Dock.Top);
            return new Border
            {
                CornerRadius = new CornerRadius(3),
                [!Border.BorderBrushProperty] = box[!BorderBrushProperty],
                [!Border.BorderThicknessProperty] = box[!BorderThicknessProperty],
                [!Border.BackgroundProperty] = box[!BackgroundProperty],
                Child = new DockPanel { Children = { header.RegisterInNameScope(scope), content.RegisterInNameScope(scope) } },
            };
        });
    }
}
