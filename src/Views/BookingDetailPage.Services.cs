/*
 * Gives the booking detail page its secure storage, API and notification services; the constructor
 * builds the page's UI, then keeps each injected service in a read-only field.
 */
using galbedex.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace galbedex.Views;

public partial class BookingDetailPage : ContentPage
{
    private readonly ISecureStorageService _storage;
    private readonly IApiService _api;
    private readonly INotificationService _notif;
    /// <summary>
    /// The constructor leaves this unset, so it is null right after the page is built.
    /// </summary>
    private BookingDto _booking;

    public BookingDetailPage(
        ISecureStorageService storage,
        IApiService api,
        INotificationService notif)
    {
        InitializeComponent();
        _storage = storage;
        _api = api;
        _notif = notif;
    }

    private sealed partial class DetailState
    {
        public DetailState()
        {
        }
    }
}
