/*
 * Supplies the runtime services a compiled Avalonia XAML style file needs while it builds objects.
 * Context<TTarget> is the service provider: the builder pushes each object before filling it and
 * pops it afterwards, so TargetObject and Parents follow the current nesting. GetService answers
 * from the context's own name scope, then from the context itself, then from the static providers,
 * then from the parent provider. XamlIlHelpers describes Setter.Value without reflection, and
 * SharedStyles builds a text box template whose named parts go into the provider's name scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The pieces that the XAML compiler would generate beside a compiled style file such as
    /// SharedStyles.
    /// </summary>
    public static class XamlIlContext
    {
        /// <summary>
        /// The service provider that a compiled file hands to markup extensions while it builds
        /// its root: the parent stack, the root object, the base URI, the target being provided
        /// and the name scope; anything else is asked of the parent provider.
        /// </summary>
        public class Context<TTarget> : IServiceProvider, IProvideValueTarget, IRootObjectProvider, IUriContext,
            IAvaloniaXamlIlParentStackProvider, IAvaloniaXamlIlEagerParentStackProvider
        {
            /// <summary>
            /// May be null; lookups that fall through to it then end with null, and Parents stops
            /// at the local stack.
            /// </summary>
            private readonly IServiceProvider _parent;
            /// <summary>
            /// Searched in array order after this context, and the first element of a matching type
            /// wins; a null argument becomes an empty array.
            /// </summary>
            private readonly object[] _staticProviders;
            /// <summary>
            /// Holds the innermost object last. PushParent and PopParent must pair up, because
            /// TargetObject reads the last entry and Parents walks the list backwards.
            /// </summary>
            private readonly List<object> _parents = new List<object>();

            public TTarget RootObject;
            public object IntermediateRoot;
            public object ProvideTargetProperty;
            /// <summary>
            /// A fresh scope for each context. GetService returns it for INameScope before any
            /// other lookup, so parts registered through this provider land here.
            /// </summary>
            public INameScope AvaloniaNameScope = new NameScope();

            public Context(IServiceProvider parent, object[] staticProviders, string baseUri)
            {
                _parent = parent;
                _staticProviders = staticProviders ?? Array.Empty<object>();
                // Any non-null string must be absolute, since this Uri constructor throws
                // UriFormatException on relative text.
                BaseUri = baseUri == null ? null : new Uri(baseUri);
            }

            public void PushParent(object parent) => _parents.Add(parent);

            /// <summary>
            /// On an empty stack the index is -1, and RemoveAt throws ArgumentOutOfRangeException.
            /// </summary>
            public void PopParent() => _parents.RemoveAt(_parents.Count - 1);

            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(INameScope)) return AvaloniaNameScope;
                if (serviceType.IsInstanceOfType(this)) return this;
                // Example: a type offered only by staticProviders[1] returns that element without
                // asking the parent; with no match anywhere the result is null.
                return _staticProviders.FirstOrDefault(serviceType.IsInstanceOfType) ?? _parent?.GetService(serviceType);
            }

            public object TargetObject => _parents.LastOrDefault();
            public object TargetProperty => ProvideTargetProperty;
            object IRootObjectProvider.RootObject => RootObject;
            public object IntermediateRootObject => IntermediateRoot;
            public Uri BaseUri { get; set; }

            public IReadOnlyList<object> DirectParentsStack => _parents;

            /// <summary>
            /// Null when there is no parent or when the parent offers no parent-stack provider.
            /// </summary>
            public IAvaloniaXamlIlEagerParentStackProvider ParentProvider =>
                _parent?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) is IAvaloniaXamlIlParentStackProvider parentStack
                    ? XamlIlRuntimeHelpers.AsEagerParentStackProvider(parentStack)
                    : null;

            /// <summary>
            /// The innermost parent first, then those of the parent provider.
            /// </summary>
            public IEnumerable<object> Parents
            {
                get
                {
                    // Example: after pushing Style then Setter, under a parent whose stack yields
                    // Window, the order is Setter, Style, Window. Because this is an iterator, it
                    // reads both stacks when enumerated, not when the property is read.
                    for (int i = _parents.Count - 1; i >= 0; i--) yield return _parents[i];
                    if (_parent?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) is IAvaloniaXamlIlParentStackProvider parentStack)
                        foreach (object parent in parentStack.Parents) yield return parent;
                }
            }
        }
    }

    public static class XamlIlHelpers
    {
        /// <summary>
        /// Both accessors cast their argument to Setter, so any other object throws
        /// InvalidCastException.
        /// </summary>
        private static readonly IPropertyInfo SetterValue = new ClrPropertyInfo(nameof(Setter.Value),
            setter => ((Setter)setter).Value, (setter, value) => ((Setter)setter).Value = value, typeof(object));

        /// <summary>
        /// The property information of Setter.Value, the target of the dynamic resources in
        /// SharedStyles.
        /// </summary>
        public static IPropertyInfo SetterValueProperty() => SetterValue;
    }

    public partial class SharedStyles
    {
        /// <summary>
        /// The XML namespaces of the style file; it declares none beyond the defaults.
        /// </summary>
        public class XmlNamespaceInfo : IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public static readonly XmlNamespaceInfo Singleton = new XmlNamespaceInfo();

            public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; } =
                new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>();
        }

        public class EmptyTextBoxTemplate
        {
            /// <summary>
            /// The template of an empty GalririoTextBox: its border, and the scroll viewer and
            /// text presenter that a TextBox looks for, so that typed text is taken and shown.
            /// </summary>
            public static object Build(IServiceProvider serviceProvider)
            {
                // Null when the provider has no name scope; the Register calls below are then
                // skipped, and the parts can't be found by name.
                var nameScope = (INameScope)serviceProvider.GetService(typeof(INameScope));
                // Text is bound two-way so that typing in the presenter reaches the TextBox; the
                // other bindings copy the control's caret, selection, wrapping, password and brush
                // settings.
                var presenter = new TextPresenter
                {
                    Name = "PART_TextPresenter",
                    [!TextPresenter.TextProperty] = new TemplateBinding(TextBox.TextProperty) { Mode = BindingMode.TwoWay },
                    [!TextPresenter.CaretIndexProperty] = new TemplateBinding(TextBox.CaretIndexProperty),
                    [!TextPresenter.SelectionStartProperty] = new TemplateBinding(TextBox.SelectionStartProperty),
                    [!TextPresenter.SelectionEndProperty] = new TemplateBinding(TextBox.SelectionEndProperty),
                    [!TextPresenter.TextAlignmentProperty] = new TemplateBinding(TextBox.TextAlignmentProperty),
                    [!TextPresenter.TextWrappingProperty] = new TemplateBinding(TextBox.TextWrappingProperty),
                    [!TextPresenter.PasswordCharProperty] = new TemplateBinding(TextBox.PasswordCharProperty),
                    [!TextPresenter.RevealPasswordProperty] = new TemplateBinding(TextBox.RevealPasswordProperty),
                    [!TextPresenter.CaretBrushProperty] = new TemplateBinding(TextBox.CaretBrushProperty),
                    [!TextPresenter.SelectionBrushProperty] = new TemplateBinding(TextBox.SelectionBrushProperty),
                    [!TextPresenter.SelectionForegroundBrushProperty] = new TemplateBinding(TextBox.SelectionForegroundBrushProperty),
                    [!Layoutable.VerticalAlignmentProperty] = new TemplateBinding(ContentControl.VerticalContentAlignmentProperty),
                };
                // Scroll bar visibility comes from the templated control's attached ScrollViewer
                // properties.
                var scrollViewer = new ScrollViewer
                {
                    Name = "PART_ScrollViewer",
                    Content = presenter,
                    [!ScrollViewer.HorizontalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty),
                    [!ScrollViewer.VerticalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty),
                };
                nameScope?.Register(presenter.Name, presenter);
                nameScope?.Register(scrollViewer.Name, scrollViewer);
                // The border is the template root and isn't registered; its look and padding
                // follow the templated control.
                return new Border
                {
                    Name = "PART_BorderElement",
                    Child = scrollViewer,
                    [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                    [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                    [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                    [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
                    [!Decorator.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
                };
            }
        }
    }
}
