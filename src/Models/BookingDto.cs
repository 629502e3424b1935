namespace galbedex.Models
{
    // Declared for BookingDetailPage.3.xaml.cs.
    public interface ISecureStorageService { }
    public interface IApiService { }
    public interface INotificationService { }
    public class BookingDto { }
}
