/*
 * Code-behind for an Avalonia authentication form. It loads the XAML, looks up five named controls
 * and forwards their events to the AuthViewModel held in DataContext. A submit click runs
 * SubmitCommand, and leaving any of the four text boxes runs TouchFieldCommand with that field's
 * name as a string. Each handler checks the DataContext type when the event fires, so it does
 * nothing unless an AuthViewModel is set.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using PelveTor.ViewModels;

namespace PelveTor.Views;

public partial class AuthView : UserControl
{
    private TextBox? _usernameTextBox;
    private TextBox? _emailTextBox;
    private TextBox? _passwordTextBox;
    private TextBox? _confirmPasswordTextBox;
    private Button? _submitButton;

    public AuthView()
    {
        InitializeComponent();
        // Must follow InitializeComponent, because the control fields stay null until the lookup;
        // in the reverse order, no handler would be attached.
        AttachEventHandlers();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        _usernameTextBox = this.FindControl<TextBox>("UsernameTextBox");
        _emailTextBox = this.FindControl<TextBox>("EmailTextBox");
        _passwordTextBox = this.FindControl<TextBox>("PasswordTextBox");
        _confirmPasswordTextBox = this.FindControl<TextBox>("ConfirmPasswordTextBox");
        _submitButton = this.FindControl<Button>("SubmitButton");
    }

    private void AttachEventHandlers()
    {
        // FindControl yields null when no control has that name, so a missing control is skipped
        // rather than failing.
        if (_submitButton != null)
        {
            _submitButton.Click += OnSubmitButtonClick;
        }
        if (_usernameTextBox != null)
        {
            _usernameTextBox.LostFocus += OnUsernameLostFocus;
        }
        if (_emailTextBox != null)
        {
            _emailTextBox.LostFocus += OnEmailLostFocus;
        }
        if (_passwordTextBox != null)
        {
            _passwordTextBox.LostFocus += OnPasswordLostFocus;
        }
        if (_confirmPasswordTextBox != null)
        {
            _confirmPasswordTextBox.LostFocus += OnConfirmPasswordLostFocus;
        }
    }

    private void OnSubmitButtonClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AuthViewModel viewModel)
        {
            // The command gets a null parameter, unlike the field-name strings used for losing
            // focus below.
            viewModel.SubmitCommand.Execute(null);
        }
    }

    private void OnUsernameLostFocus(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AuthViewModel viewModel)
        {
            viewModel.TouchFieldCommand.Execute("Username");
        }
    }

    private void OnEmailLostFocus(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AuthViewModel viewModel)
        {
            viewModel.TouchFieldCommand.Execute("Email");
        }
    }

    private void OnPasswordLostFocus(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AuthViewModel viewModel)
        {
            viewModel.TouchFieldCommand.Execute("Password");
        }
    }

    private void OnConfirmPasswordLostFocus(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AuthViewModel viewModel)
        {
            viewModel.TouchFieldCommand.Execute("ConfirmPassword");
        }
    }
}
