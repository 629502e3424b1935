/*
 * Exposes one bindable command that opens a fixed web address in the device's system browser.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using galbedex.Models;

namespace galbedex.ViewModels
{
    public class AboutViewModel
    {
        public ICommand OpenWebCommand { get; }
        public AboutViewModel()
        {
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://www.hotelvendor.example"));
        }
    }	
}
