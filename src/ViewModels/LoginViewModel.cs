/*
 * Gives the login view model one command that opens a fixed web address in the system browser;
 * everything else comes from BaseViewModel.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace galbedex.ViewModels
{
    class LoginViewModel : BaseViewModel
    {
        public ICommand OpenWebCommand { get; }

        public LoginViewModel()
        {
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://www.hotelvendor.example/mobile"));
        }
    }
}
