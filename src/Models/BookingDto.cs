/*
 * Declares three interfaces and one class, all with empty bodies.
 */
namespace galbedex.Models
{
    // Declared for BookingDetailPage.Services.cs.
    public interface ISecureStorageService { }
    public interface IApiService { }
    public interface INotificationService { }
    public class BookingDto { }
}
