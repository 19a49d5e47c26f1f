/*
 * Loads each element view's XAML from the source tree and walks its elements, resolving every
 * binding path by reflection against the type that is the data context at that point. Failures are
 * collected rather than thrown, so one run lists every broken path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UValueCalculator.ViewModels;
using Xunit;

namespace UValueCalculator.Tests
{
    /// <summary>
    /// A wrong binding path does not fail the build, so every binding path of each element view is
    /// resolved on its view model: rows of an ItemsSource against its item type, and the inside
    /// of an element with a DataContext binding against that type.
    /// </summary>
    public class ViewBindingTests
    {
        /// <summary>
        /// Captures the path after {Binding, with or without Path=, up to a comma, brace or space.
        /// For example, {Binding Path=Elements, Mode=TwoWay} gives Elements, and a bare {Binding}
        /// gives an empty path.
        /// </summary>
        private static readonly Regex BindingPath = new Regex(@"^\{Binding\s*(?:Path=)?([^,}\s]*)");

        [Fact]
        public void EveryBindingPathOfTheElementViewsResolvesOnItsViewModel()
        {
            var views = new Dictionary<string, Type>
            {
                ["WallView.xaml"] = typeof(WallViewModel),
                ["FloorView.xaml"] = typeof(FloorViewModel),
                ["RoofView.xaml"] = typeof(RoofViewModel),
                ["WindowView.xaml"] = typeof(WindowViewModel),
                ["BasementView.xaml"] = typeof(BasementViewModel)
            };
            var failures = new List<string>();

            foreach (var view in views)
            {
                var root = XDocument.Load(Path.Combine(FindViewsFolder(), view.Key)).Root;
                Check(root, view.Value, view.Key, failures);
            }

            Assert.Empty(failures);
        }

        private static void Check(XElement element, Type context, string file, List<string> failures)
        {
            Type Bind(XAttribute attribute, Type on)
            {
                var match = BindingPath.Match(attribute.Value);
                // Values that are not bindings, and bare bindings, leave the context unchanged.
                if (!match.Success || match.Groups[1].Value.Length == 0) return on;
                var type = Resolve(on, match.Groups[1].Value);
                if (type == null) failures.Add($"{file}: {element.Name.LocalName}.{attribute.Name.LocalName} = {attribute.Value} on {on.Name}");
                return type;
            }

            var own = context;
            var dataContext = element.Attribute("DataContext");
            // A DataContext that does not resolve is already recorded, so the children fall back
            // to the outer context instead of going unchecked.
            if (dataContext != null) own = Bind(dataContext, context) ?? context;
            var itemsSource = element.Attribute("ItemsSource");
            // DataContext and ItemsSource are resolved separately; every other attribute is
            // checked against the element's own context.
            foreach (var attribute in element.Attributes().Where(a => a != dataContext && a != itemsSource))
            {
                Bind(attribute, own);
            }

            var inner = own;
            if (itemsSource != null)
            {
                var collection = Bind(itemsSource, own);
                // Looks for IEnumerable<T> among the collection's interfaces or in the type
                // itself, so ObservableCollection<UElement> gives UElement. A non-generic or
                // unresolved source keeps the outer context.
                inner = collection?.GetInterfaces().Append(collection)
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    ?.GetGenericArguments()[0] ?? own;
            }
            foreach (var child in element.Elements())
            {
                Check(child, inner, file, failures);
            }
        }

        /// <summary>
        /// Follows a dotted path one property at a time and returns the last property's type, or
        /// null as soon as a segment is not found.
        /// </summary>
        private static Type Resolve(Type type, string path)
        {
            foreach (var name in path.Split('.'))
            {
                PropertyInfo property = null;
                for (var t = type; t != null && property == null; t = t.BaseType)
                {
                    // Using DeclaredOnly while walking up the base types finds the most derived
                    // declaration first. A plain GetProperty would throw AmbiguousMatchException
                    // for a property hidden with new.
                    property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                }
                if (property == null) return null;
                type = property.PropertyType;
            }
            return type;
        }

        private static string FindViewsFolder()
        {
            // Climbs from the test output folder toward the root until it finds a folder that
            // holds src/Views.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var views = Path.Combine(dir.FullName, "src", "Views");
                if (Directory.Exists(views)) return views;
            }
            throw new DirectoryNotFoundException("src/Views");
        }
    }
}
