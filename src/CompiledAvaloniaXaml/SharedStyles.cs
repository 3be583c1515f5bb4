/*
 * Builds a fixed list of Avalonia styles and appends them to a caller-supplied Styles collection.
 * Populate creates a XAML runtime context rooted at that collection. For each style it calls
 * BeginStyle, then one or more setter helpers, then EndStyle, so the context's parent stack
 * mirrors the nesting of collection, style and setter while values are produced. AddResource turns
 * a resource key into a dynamic resource value, so the property follows later changes to that
 * resource. AddColor sets a fixed brush built from a packed colour value. After the last style the
 * collection is popped, and the context's name scope is attached and completed.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml {
    public partial class SharedStyles {
        /// <summary>
        /// Fills styles with the shared control styles in a fixed order. Among equally ranked selectors,
        /// a later style wins, so the order of the calls below matters.
        /// </summary>
        public static unsafe void Populate(IServiceProvider serviceProvider, Styles styles) {
            // The URI is the base used to resolve relative references, and the XmlNamespaceInfo
            // singleton is passed in as the context's only static provider.
            XamlIlContext.Context<Styles> context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { SharedStyles.XmlNamespaceInfo.Singleton }, @"avares://ElmeDor/ResourceDictionary/Styles.axaml");
            // RootObject and IntermediateRoot both point at the collection. Pushing it first makes
            // it the outermost parent entry, which the PopParent at the end of Populate removes,
            // so every push made in between has to be matched by a pop.
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            context.PushParent(styles);

            // Every block follows the same shape. BeginStyle pushes the new style as the current
            // parent, the setters are added, and EndStyle pops it and appends it to styles.
            // Leaving out EndStyle would keep the style on the parent stack and out of the
            // collection.
            Style button1 = BeginStyle(context, ClassOf(typeof(Button), "GalririoButton1"));
            AddResource(context, button1, TemplatedControl.BackgroundProperty, "GalririoAccent");
            AddResource(context, button1, TemplatedControl.ForegroundProperty, "GalririoForeground1");
            AddColor(button1, TemplatedControl.BorderBrushProperty, 4278190080U);
            EndStyle(context, styles, button1);

            // The selector adds :pointerover to the class, so this style applies only while the
            // pointer is over a GalririoButton1 button. It is added after the plain class style
            // and sets only the background. Foreground and border still come from the style above.
            Style button1Hover = BeginStyle(context, WithPseudoClass(typeof(Button), "GalririoButton1", ":pointerover"));
            AddColor(button1Hover, TemplatedControl.BackgroundProperty, 4281834953U);
            EndStyle(context, styles, button1Hover);

            Style button2 = BeginStyle(context, ClassOf(typeof(Button), "GalririoButton2"));
            AddResource(context, button2, TemplatedControl.BackgroundProperty, "GalririoBackground");
            AddResource(context, button2, TemplatedControl.ForegroundProperty, "GalririoForeground");
            AddResource(context, button2, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            EndStyle(context, styles, button2);

            Style button2Hover = BeginStyle(context, WithPseudoClass(typeof(Button), "GalririoButton2", ":pointerover"));
            AddColor(button2Hover, TemplatedControl.BackgroundProperty, 4292927712U);
            EndStyle(context, styles, button2Hover);

            Style button3 = BeginStyle(context, ClassOf(typeof(Button), "GalririoButton3"));
            // AddColor takes no context because a fixed brush has nothing to resolve; only the
            // resource setters need the parent stack.
            AddColor(button3, TemplatedControl.BackgroundProperty, 16777215U);
            AddResource(context, button3, TemplatedControl.ForegroundProperty, "GalririoAccent");
            AddColor(button3, TemplatedControl.BorderBrushProperty, 16777215U);
            EndStyle(context, styles, button3);

            Style button3Hover = BeginStyle(context, WithPseudoClass(typeof(Button), "GalririoButton3", ":pointerover"));
            AddColor(button3Hover, TemplatedControl.ForegroundProperty, 4281834953U);
            EndStyle(context, styles, button3Hover);

            // Label styles set only the foreground. Background and border are left to whatever
            // other styles reach the Label.
            Style labelPrimary = BeginStyle(context, ClassOf(typeof(Label), "GalririoLabelPrimary"));
            AddResource(context, labelPrimary, TemplatedControl.ForegroundProperty, "GalririoTextPrimary");
            EndStyle(context, styles, labelPrimary);

            Style labelSecondary = BeginStyle(context, ClassOf(typeof(Label), "GalririoLabelSecondary"));
            AddResource(context, labelSecondary, TemplatedControl.ForegroundProperty, "GalririoTextSecondary");
            EndStyle(context, styles, labelSecondary);

            Style labelAccent = BeginStyle(context, ClassOf(typeof(Label), "GalririoLabelAccent"));
            AddResource(context, labelAccent, TemplatedControl.ForegroundProperty, "GalririoAccent");
            EndStyle(context, styles, labelAccent);

            Style textBox = BeginStyle(context, ClassOf(typeof(TextBox), "GalririoTextBox"));
            AddResource(context, textBox, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            AddResource(context, textBox, TemplatedControl.ForegroundProperty, "GalririoForeground");
            AddResource(context, textBox, TemplatedControl.BackgroundProperty, "GalririoBackground");
            EndStyle(context, styles, textBox);

            // This needs both the GalririoTextBox class and :empty, so it ranks above the plain
            // class style and wins while the box has no text. It repeats the same three brushes so
            // the swapped template still gets them.
            Style emptyTextBox = BeginStyle(context, WithPseudoClass(typeof(TextBox), "GalririoTextBox", ":empty"));
            AddResource(context, emptyTextBox, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            AddResource(context, emptyTextBox, TemplatedControl.ForegroundProperty, "GalririoForeground");
            AddResource(context, emptyTextBox, TemplatedControl.BackgroundProperty, "GalririoBackground");
            ControlTemplate emptyTemplate = new ControlTemplate();
            // The template body is built lazily by Build each time a template is applied. It
            // captures this context, which therefore stays live after Populate returns.
            emptyTemplate.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)(&SharedStyles.EmptyTextBoxTemplate.Build), context);
            // The template is applied through an ordinary setter, so it takes effect only while
            // this style's selector matches the TextBox.
            emptyTextBox.Add(new Setter { Property = TemplatedControl.TemplateProperty, Value = emptyTemplate });
            EndStyle(context, styles, emptyTextBox);

            Style textBoxSubtle = BeginStyle(context, ClassOf(typeof(TextBox), "GalririoTextBoxSubtle"));
            AddColor(textBoxSubtle, TemplatedControl.BorderBrushProperty, 16777215U);
            AddResource(context, textBoxSubtle, TemplatedControl.ForegroundProperty, "GalririoTextSecondary");
            AddColor(textBoxSubtle, TemplatedControl.BackgroundProperty, 16777215U);
            EndStyle(context, styles, textBoxSubtle);

            Style textBoxAccent = BeginStyle(context, ClassOf(typeof(TextBox), "GalririoTextBoxAccent"));
            AddResource(context, textBoxAccent, TemplatedControl.BorderBrushProperty, "GalririoAccent");
            AddResource(context, textBoxAccent, TemplatedControl.ForegroundProperty, "GalririoForeground");
            AddColor(textBoxAccent, TemplatedControl.BackgroundProperty, 4293325562U);
            EndStyle(context, styles, textBoxAccent);

            // The ListBox, DataGrid and CheckBox blocks below set the same three brush properties
            // through TemplatedControl, which each of these control types derives from.
            Style listBoxPrimary = BeginStyle(context, ClassOf(typeof(ListBox), "GalririoListBoxPrimary"));
            AddResource(context, listBoxPrimary, TemplatedControl.BackgroundProperty, "GalririoBackground");
            AddResource(context, listBoxPrimary, TemplatedControl.ForegroundProperty, "GalririoForeground");
            AddResource(context, listBoxPrimary, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            EndStyle(context, styles, listBoxPrimary);

            Style listBoxSecondary = BeginStyle(context, ClassOf(typeof(ListBox), "GalririoListBoxSecondary"));
            AddColor(listBoxSecondary, TemplatedControl.BackgroundProperty, 4292072403U);
            AddResource(context, listBoxSecondary, TemplatedControl.ForegroundProperty, "GalririoForeground");
            AddColor(listBoxSecondary, TemplatedControl.BorderBrushProperty, 4278190080U);
            EndStyle(context, styles, listBoxSecondary);

            Style listBoxAccent = BeginStyle(context, ClassOf(typeof(ListBox), "GalririoListBoxAccent"));
            AddColor(listBoxAccent, TemplatedControl.BackgroundProperty, 4291618806U);
            AddResource(context, listBoxAccent, TemplatedControl.ForegroundProperty, "GalririoAccent");
            AddResource(context, listBoxAccent, TemplatedControl.BorderBrushProperty, "GalririoAccent");
            EndStyle(context, styles, listBoxAccent);

            // Class names are compared as exact strings, so markup has to spell
            // GalririoDatagridPrimary with this casing. That casing differs from the resource
            // keys, such as GalririoDataGridBackground.
            Style dataGridPrimary = BeginStyle(context, ClassOf(typeof(DataGrid), "GalririoDatagridPrimary"));
            AddResource(context, dataGridPrimary, TemplatedControl.BackgroundProperty, "GalririoDataGridBackground");
            AddResource(context, dataGridPrimary, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            AddResource(context, dataGridPrimary, TemplatedControl.ForegroundProperty, "GalririoForeground");
            EndStyle(context, styles, dataGridPrimary);

            Style dataGridAlt = BeginStyle(context, ClassOf(typeof(DataGrid), "GalririoDatagridAlt"));
            AddColor(dataGridAlt, TemplatedControl.BackgroundProperty, 4294506744U);
            AddColor(dataGridAlt, TemplatedControl.BorderBrushProperty, 4286611584U);
            AddResource(context, dataGridAlt, TemplatedControl.ForegroundProperty, "GalririoTextPrimary");
            EndStyle(context, styles, dataGridAlt);

            Style dataGridAccent = BeginStyle(context, ClassOf(typeof(DataGrid), "GalririoDatagridAccent"));
            AddColor(dataGridAccent, TemplatedControl.BackgroundProperty, 4293325562U);
            AddResource(context, dataGridAccent, TemplatedControl.BorderBrushProperty, "GalririoAccent");
            AddResource(context, dataGridAccent, TemplatedControl.ForegroundProperty, "GalririoAccent");
            EndStyle(context, styles, dataGridAccent);

            Style checkBoxPrimary = BeginStyle(context, ClassOf(typeof(CheckBox), "GalririoCheckboxPrimary"));
            AddResource(context, checkBoxPrimary, TemplatedControl.ForegroundProperty, "GalririoTextPrimary");
            AddResource(context, checkBoxPrimary, TemplatedControl.BackgroundProperty, "GalririoBackground");
            AddResource(context, checkBoxPrimary, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            EndStyle(context, styles, checkBoxPrimary);

            // Checked variants pair the class with :checked, so they apply only while the box is
            // checked, and the base class style covers the unchecked state.
            Style checkBoxPrimaryChecked = BeginStyle(context, WithPseudoClass(typeof(CheckBox), "GalririoCheckboxPrimary", ":checked"));
            AddResource(context, checkBoxPrimaryChecked, TemplatedControl.ForegroundProperty, "GalririoAccent");
            // Resource keys are not tied to control types. A checked primary box uses the same key
            // as data grid row selection, so changing that resource changes both.
            AddResource(context, checkBoxPrimaryChecked, TemplatedControl.BackgroundProperty, "GalririoDataGridRowSelected");
            AddResource(context, checkBoxPrimaryChecked, TemplatedControl.BorderBrushProperty, "GalririoAccent");
            EndStyle(context, styles, checkBoxPrimaryChecked);

            Style checkBoxSecondary = BeginStyle(context, ClassOf(typeof(CheckBox), "GalririoCheckboxSecondary"));
            AddResource(context, checkBoxSecondary, TemplatedControl.ForegroundProperty, "GalririoTextSecondary");
            AddResource(context, checkBoxSecondary, TemplatedControl.BackgroundProperty, "GalririoRadioBackground");
            AddResource(context, checkBoxSecondary, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            EndStyle(context, styles, checkBoxSecondary);

            Style checkBoxSecondaryChecked = BeginStyle(context, WithPseudoClass(typeof(CheckBox), "GalririoCheckboxSecondary", ":checked"));
            AddResource(context, checkBoxSecondaryChecked, TemplatedControl.ForegroundProperty, "GalririoForeground");
            AddColor(checkBoxSecondaryChecked, TemplatedControl.BackgroundProperty, 4289769648U);
            AddResource(context, checkBoxSecondaryChecked, TemplatedControl.BorderBrushProperty, "GalririoBorder");
            EndStyle(context, styles, checkBoxSecondaryChecked);

            Style checkBoxAccent = BeginStyle(context, ClassOf(typeof(CheckBox), "GalririoCheckboxAccent"));
            AddResource(context, checkBoxAccent, TemplatedControl.ForegroundProperty, "GalririoAccent");
            AddColor(checkBoxAccent, TemplatedControl.BackgroundProperty, 16777215U);
            AddResource(context, checkBoxAccent, TemplatedControl.BorderBrushProperty, "GalririoAccent");
            EndStyle(context, styles, checkBoxAccent);

            Style checkBoxAccentChecked = BeginStyle(context, WithPseudoClass(typeof(CheckBox), "GalririoCheckboxAccent", ":checked"));
            AddColor(checkBoxAccentChecked, TemplatedControl.ForegroundProperty, 4294967295U);
            AddResource(context, checkBoxAccentChecked, TemplatedControl.BackgroundProperty, "GalririoAccent");
            AddResource(context, checkBoxAccentChecked, TemplatedControl.BorderBrushProperty, "GalririoAccent");
            EndStyle(context, styles, checkBoxAccentChecked);

            // This pop removes the collection pushed at the start. With every BeginStyle matched
            // by EndStyle and every setter push matched inside AddResource, this leaves the parent
            // stack as it was before Populate pushed.
            context.PopParent();
            // The name scope is attached only if the root object passes the StyledElement test,
            // but it is marked complete either way.
            if ((object)styles is StyledElement element) NameScope.SetNameScope(element, context.AvaloniaNameScope);
            context.AvaloniaNameScope.Complete();
        }

        /// <summary>
        /// Builds a TypeName.ClassName selector. OfType with a null previous selector starts the
        /// chain, so it matches controls of exactly controlType, not subclasses, that carry the
        /// class. For example, ClassOf(typeof(Button), "GalririoButton1") gives
        /// Button.GalririoButton1.
        /// </summary>
        private static Selector ClassOf(Type controlType, string className) {
            return Selectors.Class(Selectors.OfType(null, controlType), className);
        }

        /// <summary>
        /// Passes the pseudo-class through Selectors.Class with its leading colon kept in the name,
        /// because the colon is what marks it as a pseudo-class. For example, (typeof(Button),
        /// "GalririoButton1", ":pointerover") gives Button.GalririoButton1:pointerover.
        /// </summary>
        private static Selector WithPseudoClass(Type controlType, string className, string pseudoClass) {
            return Selectors.Class(ClassOf(controlType, className), pseudoClass);
        }

        /// <summary>
        /// The style is pushed before its selector is set, and it stays the current parent for
        /// every setter added until the matching EndStyle. Each BeginStyle must therefore be paired
        /// with exactly one EndStyle, in nesting order.
        /// </summary>
        private static Style BeginStyle(XamlIlContext.Context<Styles> context, Selector selector) {
            Style style = new Style();
            context.PushParent(style);
            style.Selector = selector;
            return style;
        }

        /// <summary>
        /// Pops first and then appends, so the style joins the collection only after all of its
        /// setters are in place and the parent stack is back to the collection.
        /// </summary>
        private static void EndStyle(XamlIlContext.Context<Styles> context, Styles styles, Style style) {
            context.PopParent();
            styles.Add(style);
        }

        /// <summary>
        /// Pushes the setter so the DynamicResourceExtension sees it as the immediate parent. The
        /// setter's Value property is named as the provide target only for the ProvideValue call,
        /// and it is cleared straight after so later calls on the shared context do not see a stale
        /// target. Pop and add come last, leaving the stack as it was on entry.
        /// </summary>
        private static void AddResource(XamlIlContext.Context<Styles> context, Style style, AvaloniaProperty property, string resourceKey) {
            Setter setter = new Setter();
            context.PushParent(setter);
            setter.Property = property;
            DynamicResourceExtension resource = new DynamicResourceExtension(resourceKey);
            context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
            setter.Value = resource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
        }

        /// <summary>
        /// Creates a new immutable brush for each call from a packed ARGB value. Unlike
        /// AddResource, the value is fixed and does not follow resource changes.
        /// </summary>
        private static void AddColor(Style style, AvaloniaProperty property, uint color) {
            style.Add(new Setter { Property = property, Value = new ImmutableSolidColorBrush(color) });
        }
    }
}
