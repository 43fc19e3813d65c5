/*
 * Builds three kinds of modal popup in code (a yes/no question, an alert with one Ok button and a
 * text prompt) and hands the user's answer back as an awaitable result. Each method lays out a
 * four-row grid of title, divider, body and buttons on a PopupPage, pushes it with the given
 * INavigation, and then awaits a TaskCompletionSource. The button Clicked handlers pop the popup
 * first and only then complete that source, so the caller resumes after the popup is gone. Text
 * and divider colors are fixed, while the grid background comes from the application resource
 * Primary.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Percorsi
{
    public static class DialogHelper
    {
        /// <summary>
        /// Returns true when the user taps Si and false on No. The returned task completes only
        /// from those two button handlers, so the caller waits until one of them is tapped.
        /// </summary>
        public static async Task<bool> ShowAsync(string message, string title, INavigation navigation)
        {
            var page = new PopupPage();
            // A background tap would close the popup without running any handler and would leave
            // the awaited task unfinished. With this off, closing goes through the buttons that
            // complete the task.
            page.CloseWhenBackgroundIsClicked = false;

            // Completed by whichever button is tapped; its Task is what the method awaits at the
            // end.
            var taskCompletitionSource = new TaskCompletionSource<bool>();

            var labelTitle = new Label()
            {
                Text = title,
                FontSize = 21,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(24, 0)
            };

            // Rows are set through attached properties, so the order of the grid's Children list
            // does not decide placement: the divider, listed last, still lands in row 1.
            Grid.SetRow(labelTitle, 0);

            var boxDivider = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
            };
            Grid.SetRow(boxDivider, 1);

            var labelMessage = new Label()
            {
                Text = message,
                FontSize = 17,
                Margin = new Thickness(24, 12),
                TextColor = Color.White
            };

            Grid.SetRow(labelMessage, 2);

            var buttonNo = new Button()
            {
                Text = "No",
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                CornerRadius = 0,
                FontSize = 14,
                WidthRequest = 90,
                HeightRequest = 45
            };
            buttonNo.Clicked += async (s, args) =>
            {
                // close the modal
                await navigation.PopPopupAsync();
                // TrySetResult ignores every call after the first, so a later tap after the source
                // is already complete has no effect instead of throwing.
                taskCompletitionSource.TrySetResult(false);
            };
            Grid.SetColumn(buttonNo, 0);

            var buttonYes = new Button()
            {
                Text = "Si",
                FontSize = 14,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                CornerRadius = 0,
                WidthRequest = 90,
                HeightRequest = 45

            };
            buttonYes.Clicked += async (s, args) =>
            {
                // close the modal
                await navigation.PopPopupAsync();
                taskCompletitionSource.TrySetResult(true);
            };
            Grid.SetColumn(buttonYes, 1);

            var stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { buttonNo, buttonYes }
            };

            // Both buttons share row 3 inside a right-aligned horizontal StackLayout, with No to
            // the left of Si.
            Grid.SetRow(stack, 3);

            // Four rows with equal star weight hold title, divider, message and buttons in that
            // order.
            var grid = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                },
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Margin = new Thickness(20),
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    labelTitle,
                    labelMessage,
                    stack,
                    boxDivider
                },
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            page.Content = grid;

            // The popup is pushed before the result is awaited. The task cannot complete earlier,
            // because its only producers are the buttons on this page.
            await navigation.PushPopupAsync(page);

            var result = await taskCompletitionSource.Task;

            return result;
        }

        /// <summary>
        /// Shows a message with a single Ok button and yields true once it is tapped, so the value
        /// only signals that the alert was dismissed.
        /// </summary>
        public static async Task<bool> AlertAsync(string message, string title, INavigation navigation)
        {
            var page = new PopupPage();
            page.CloseWhenBackgroundIsClicked = false;

            var taskCompletitionSource = new TaskCompletionSource<bool>();

            var labelTitle = new Label()
            {
                Text = title,
                FontSize = 21,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(24, 0)
            };

            Grid.SetRow(labelTitle, 0);

            var boxDivider = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
                Margin = new Thickness(-10, 0, -10, 0)
            };
            Grid.SetRow(boxDivider, 1);

            var labelMessage = new Label()
            {
                Text = message,
                FontSize = 17,
                Margin = new Thickness(24, 12),
                TextColor = Color.White
            };

            // Wrapping the message in a ScrollView lets a long text scroll within its row.
            var scrollMessage = new ScrollView() { Content = labelMessage };

            Grid.SetRow(scrollMessage, 2);

            var buttonOk = new Button()
            {
                Text = "Ok",
                FontSize = 14,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                Margin = new Thickness(12, 0),
                WidthRequest = 90,
                CornerRadius = 0,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.End
            };
            buttonOk.Clicked += async (s, args) =>
            {
                // close the modal
                await navigation.PopPopupAsync();
                // Ok is the only button and it always sets true, so AlertAsync never returns
                // false.
                taskCompletitionSource.TrySetResult(true);
            };
            Grid.SetRow(buttonOk, 3);

            var grid = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                },
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Margin = new Thickness(20),
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    labelTitle,
                    scrollMessage,
                    buttonOk,
                    boxDivider
                },
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            page.Content = grid;

            await navigation.PushPopupAsync(page);

            var result = await taskCompletitionSource.Task;

            return result;
        }

        /// <summary>
        /// Prompts for free text in an Editor, optionally prefilled with text. Returns a tuple of
        /// whether Conferma was tapped and the editor's text at that moment. Annulla also returns
        /// the current text, paired with false, so callers must check Item1 before using Item2.
        /// </summary>
        public static async Task<Tuple<bool, string>> InputAsync(string title, INavigation navigation, string text = null)
        {
            var page = new PopupPage();
            page.CloseWhenBackgroundIsClicked = false;

            var taskCompletitionSource = new TaskCompletionSource<Tuple<bool, string>>();

            var labelTitle = new Label()
            {
                Text = title,
                FontSize = 21,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(12, 0)
            };

            Grid.SetRow(labelTitle, 0);

            var boxDivider = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
                Margin = new Thickness(-10, 0, -10, 0)
            };
            Grid.SetRow(boxDivider, 1);

            var entry = new Editor()
            {
                FontSize = 17,
                Margin = new Thickness(12, 12),
                HeightRequest = 125,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromRgb(157, 159, 161)
            };

            // A null or empty text leaves the Editor at its default content instead of assigning
            // the value.
            if (!String.IsNullOrEmpty(text))
            {
                entry.Text = text;
            }

            Grid.SetRow(entry, 2);

            var buttonCancel = new Button()
            {
                Text = "Annulla",
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                CornerRadius = 0,
                FontSize = 14,
                WidthRequest = 90,
                HeightRequest = 45
            };
            buttonCancel.Clicked += async (s, args) =>
            {
                // close the modal
                await navigation.PopPopupAsync();
                // The text is read when the button is tapped, so it reflects what the user typed,
                // not the initial value.
                taskCompletitionSource.TrySetResult(new Tuple<bool, string>(false, entry.Text));
            };

            var buttonOk = new Button()
            {
                Text = "Conferma",
                FontSize = 14,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                CornerRadius = 0,
                WidthRequest = 90,
                HeightRequest = 45

            };
            buttonOk.Clicked += async (s, args) =>
            {
                // close the modal
                await navigation.PopPopupAsync();
                taskCompletitionSource.TrySetResult(new Tuple<bool, string>(true, entry.Text));
            };

            var stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { buttonCancel, buttonOk }
            };

            Grid.SetRow(stack, 3);

            var grid = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) },
                },
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Margin = new Thickness(20),
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    labelTitle,
                    entry,
                    stack,
                    boxDivider
                },
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            // Unlike the other two dialogs, the whole grid goes inside a ScrollView, so the entire
            // input dialog can scroll when it does not fit.
            page.Content = new ScrollView() { Content = grid };

            await navigation.PushPopupAsync(page);

            var result = await taskCompletitionSource.Task;

            return result;
        }

    }
}
