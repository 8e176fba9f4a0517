/*
 * Implements the reservation notification interface with methods that do nothing, so demo runs can
 * report start, progress and finish without any network traffic; the async methods return already
 * completed tasks.
 */
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Examination
{
    public class DemoReservationNotificationService : IReservationNotificationService
    {
        public void MasterNotifyFinish(string responsePath) { }

        public async Task MasterNotifyFinishAsync(string responsePath) { }

        public async Task MasterNotifyProgressAsync(string responsePath, string loginId) { }

        public void MasterNotifyStart(string responsePath) { }

        public async Task MasterNotifyStartAsync(string responsePath) { }

        public void NotifyFinish(string responsePath) { }

        public async Task NotifyFinishAsync(string responsePath) { }

        public async Task NotifyProgressAsync(string responsePath) { }

        public void NotifyStart(string responsePath) { }

        public async Task NotifyStartAsync(string responsePath) { }
    }
}
