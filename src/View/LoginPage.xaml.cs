using TalviBex.Model;
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class LoginPage : ContentPage
{
    private readonly LoginViewModel loginViewModel;

    public LoginPage(LoginViewModel loginViewModel)
    {
        InitializeComponent();
        // The view model pushes the next page through this page's stack.
        loginViewModel.Navigation = Navigation;
        this.loginViewModel = loginViewModel;
        BindingContext = loginViewModel;

        // Details saved at an earlier login are filled in again, with the box left ticked.
        var savedUser = App.UserDatabase.GetUser();
        if (savedUser != null)
        {
            loginViewModel.Username = savedUser.Username;
            loginViewModel.Password = savedUser.Password;
            SaveLogin.IsChecked = true;
        }

        // While the box stays ticked, the saved user follows what is typed.
        loginViewModel.PropertyChanged += (sender, e) =>
        {
            if (SaveLogin.IsChecked && e.PropertyName is nameof(LoginViewModel.Username) or nameof(LoginViewModel.Password))
                On_CheckChanged(SaveLogin, new CheckedChangedEventArgs(true));
        };
    }

    /// <summary>
    /// Ticking stores the username and password typed so far as the only saved user; clearing the
    /// box removes it.
    /// </summary>
    private void On_CheckChanged(object sender, CheckedChangedEventArgs e)
    {
        App.UserDatabase.DeleteAllUsers();
        if (e.Value)
        {
            App.UserDatabase.SaveUser(new User(loginViewModel.Username, loginViewModel.Password));
        }
    }
}
