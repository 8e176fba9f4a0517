/*
 * Reports the start, progress and finish of an examination by uploading a saved response file to
 * the reservations client. Every notification goes through Notify, which reads the file and
 * decrypts and validates it with the machine common key. It then posts the data with the user's
 * session and a SHA-1 of the data, and a semaphore lets only one notification per instance run at
 * a time. The master notifications are not handled: the synchronous ones do nothing and the
 * asynchronous ones throw NotSupportedException.
 */
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace DalnoDex.Core.Services.Examination
{
    public class RegularReservationNotificationService : IReservationNotificationService
    {
        private readonly Reservations _reservations;
        private readonly User _user;
        private readonly string _machineCommonKey;
        /// <summary>
        /// Allows one holder at a time, so concurrent calls to Notify queue rather than overlap.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _semaphoreSlim = new System.Threading.SemaphoreSlim(1, 1);

        public RegularReservationNotificationService(Reservations reservations, User user, string machineCommonKey)
        {
            _reservations = reservations;
            _user = user;
            _machineCommonKey = machineCommonKey;
        }

        public void MasterNotifyStart(string responsePath)
        {

        }

        public void MasterNotifyFinish(string responsePath)
        {

        }

        public Task MasterNotifyFinishAsync(string responsePath)
        {
            throw new NotSupportedException("MasterNotifyFinishAsync");
        }

        public Task MasterNotifyProgressAsync(string responsePath, string loginId)
        {
            throw new NotSupportedException("MasterNotifyProgressAsync");
        }

        public Task MasterNotifyStartAsync(string responsePath)
        {
            throw new NotSupportedException("MasterNotifyStartAsync");
        }

        public void NotifyStart(string responsePath)
        {
            // Blocks the caller until the upload ends; a failure arrives wrapped in an
            // AggregateException from Wait.
            Task.Run(async () => await NotifyStartAsync(responsePath)).Wait();
        }

        public void NotifyFinish(string responsePath)
        {
            Task.Run(async () => await NotifyFinishAsync(responsePath)).Wait();
        }

        public Task NotifyStartAsync(string responsePath)
        {
            return Notify(responsePath, "start");
        }

        public Task NotifyFinishAsync(string responsePath)
        {
            return Notify(responsePath, "finish");
        }
        public Task NotifyProgressAsync(string responsePath)
        {
            return Notify(responsePath, "progress");
        }

        private async Task Notify(string responsePath, string type)
        {
            await _semaphoreSlim.WaitAsync();

            try
            {
                var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(FileUtil.ReadAllText(responsePath));
                dataResponse.DecryptAndValidate(_machineCommonKey);
                // Only the file name, not its directory, is sent with the upload, and the hash is
                // taken over the same Data text that forms the body.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(dataResponse.Data)))
                {
                    (await _reservations
                        .NotificationAsync<ReservationNotificationResponse>(stream, new { type, file = Path.GetFileName(responsePath), sid = _user.SessionId, uid = _user.UserId, hash = HashUtil.Sha1Digest(dataResponse.Data) })
                        .ConfigureAwait(false))
                        .EnsureSuccessStatusCode();
                }
                Logger.Info("Notify(" + type + ") => Success");
            }
            catch (Exception)
            {
                Logger.Error("Notify(" + type + ") => Failed");
                // The original exception is rethrown after logging, so callers still see the
                // failure.
                throw;
            }
            finally
            {
                // Released in finally so that a failed notification does not block every later
                // one.
                _semaphoreSlim.Release();
            }
        }
    }
}
