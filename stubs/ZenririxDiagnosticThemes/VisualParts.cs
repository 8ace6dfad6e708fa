// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Builds the plain parts (buttons, check box, progress bars, text lines, templates) that the stand-in visuals are made of.
    /// </summary>
    internal static class VisualParts
    {
        public static StackPanel Row()
        {
            StackPanel row = new StackPanel();
            row.Orientation = Orientation.Horizontal;
            return row;
        }

        public static Button AddButton(Panel panel, string text, RoutedEventHandler click)
        {
            Button button = new Button();
            button.Content = text;
            button.Margin = new Thickness(2);
            button.Padding = new Thickness(6, 2, 6, 2);
            button.Click += click;
            panel.Children.Add(button);
            return button;
        }

        public static CheckBox AddCheckBox(Panel panel, string text, RoutedEventHandler isChecked, RoutedEventHandler isUnchecked)
        {
            CheckBox box = new CheckBox();
            box.Content = text;
            box.Margin = new Thickness(6, 2, 2, 2);
            box.VerticalAlignment = VerticalAlignment.Center;
            box.Checked += isChecked;
            box.Unchecked += isUnchecked;
            panel.Children.Add(box);
            return box;
        }

        public static ProgressBar AddProgressBar(Panel panel, string text)
        {
            TextBlock label = new TextBlock();
            label.Text = text;
            label.Margin = new Thickness(2, 4, 2, 0);
            panel.Children.Add(label);

            ProgressBar bar = new ProgressBar();
            bar.Minimum = 0;
            bar.Maximum = 100;
            bar.Height = 12;
            bar.Margin = new Thickness(2);
            panel.Children.Add(bar);
            return bar;
        }

        /// <summary>
        /// Adds a text line that shows the property at the path of the DataContext in the format ("{0}" is the value).
        /// </summary>
        public static void AddBoundText(Panel panel, string path, string format)
        {
            Binding binding = new Binding(path);
            binding.StringFormat = format;
            TextBlock text = new TextBlock();
            text.Margin = new Thickness(2);
            text.SetBinding(TextBlock.TextProperty, binding);
            panel.Children.Add(text);
        }

        /// <summary>
        /// Builds the plain template of a control of the type owner: one text line per pair of a property path
        /// and its format ("{0}" is the value).
        /// </summary>
        public static ControlTemplate TextTemplate(Type owner, params string[] pathsAndFormats)
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            for (int i = 0; i < pathsAndFormats.Length; i += 2)
            {
                Binding binding = new Binding(pathsAndFormats[i]);
                binding.RelativeSource = RelativeSource.TemplatedParent;
                binding.StringFormat = pathsAndFormats[i + 1];
                FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, binding);
                panel.AppendChild(text);
            }

            ControlTemplate template = new ControlTemplate(owner);
            template.VisualTree = panel;
            return template;
        }

        /// <summary>
        /// Puts the given parts on top of each other; the last one takes the remaining room.
        /// </summary>
        public static DockPanel Stack(params UIElement[] parts)
        {
            DockPanel dock = new DockPanel();
            dock.LastChildFill = true;
            foreach (UIElement part in parts)
            {
                DockPanel.SetDock(part, Dock.Top);
                dock.Children.Add(part);
            }

            return dock;
        }
    }
}
