/*
 * Synchronises a local data folder with a remote set of directories by downloading each
 * directory's index and setting files, then downloading, keeping or deleting each listed part file
 * by comparing hashes. Sync and LegacySync run the whole sync and report the outcome only through
 * ProgressEvent, CompleteEvent and ErrorEvent. SyncOne does the same for one directory and lets
 * exceptions reach its caller. The three methods share the DownloadedCount, TotalDownloadCount,
 * Status and Enabled members. In each, the index file must be downloaded before it is parsed,
 * because the later steps read it from disk through EnvironmentService paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Services;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Domains.Data
{
  /// <summary>
  /// Holds one sync run's progress counters and status, which worker tasks update while a sync
  /// runs.
  /// </summary>
  public class DataSync
  {
    public delegate void CompleteDelegate();

    public delegate void ErrorDelegate(Exception e);

    public delegate void ProgressDelegate();

    /// <summary>
    /// Enabled starts true, so a new instance syncs fully until a caller sets it false; commonKey
    /// is handed to ResponseParser.Parse when index files are read.
    /// </summary>
    public DataSync(DownloadService downloadService, IEnvironmentService environmentService, string macAddress, string baseUrl, string commonKey = null)
    {
      CommonKey = commonKey;
      DownloadService = downloadService;
      EnvironmentService = environmentService;
      MacAddress = macAddress;
      BaseUrl = baseUrl;
      Enabled = true;
    }

    /// <summary>
    /// 数量
    /// </summary>
    public int DownloadedCount { get; private set; }

    /// <summary>
    /// Compared with DownloadedCount to show progress; it holds a placeholder of 1 (0 in
    /// LegacySync) until every index has been counted.
    /// </summary>
    public int TotalDownloadCount { get; private set; }

    /// <summary>
    /// ステータス情報
    /// </summary>
    public DataSyncStatusType Status { get; private set; }

    public DownloadService DownloadService { get; private set; }

    public IEnvironmentService EnvironmentService { get; set; }

    public string MacAddress { get; set; }

    public string BaseUrl { get; set; }

    public event ProgressDelegate ProgressEvent;

    public event CompleteDelegate CompleteEvent;

    public event ErrorDelegate ErrorEvent;

    public string CommonKey { get; private set; }

    /// <summary>
    /// Checked before each group statement is handled, so setting it false mid-run stops further
    /// items without cancelling the current download.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Because this is async void, callers cannot await it or catch its exceptions; every failure
    /// is turned into an ErrorEvent call instead, and success ends with CompleteEvent.
    /// </summary>
    public async void Sync(CancellationToken token = default)
    {
      try
      {
        // A total of 1 with 0 done keeps a progress ratio defined before the real total is known.
        TotalDownloadCount = 1;
        DownloadedCount = 0;

        var dataFolderPath = EnvironmentService.GetDataFolder();
        Directory.CreateDirectory(dataFolderPath);

        Logger.Info("Getting Dirs");
        Status = DataSyncStatusType.GettingDirs;
        ProgressEvent?.Invoke();
        var dirs = await DownloadService.GetDirsAsync();

        // At most four directories are processed at once; each task blocks on its own downloads,
        // so the limit bounds concurrent directory work.
        var limitedConcurrencyLevelTaskScheduler = new LimitedConcurrencyLevelTaskScheduler(4);
        var taskFactory = new TaskFactory(limitedConcurrencyLevelTaskScheduler);
        var downloadGroupStatementCount = 0;
        var downloadIndexFileTaskList = new List<Task>();
        foreach (var dir in dirs)
        {
          downloadIndexFileTaskList.Add(taskFactory.StartNew(() =>
          {
            CreateDirectory(Path.Combine(dataFolderPath, dir));

            Logger.Info("Getting Index=" + dir);
            Status = DataSyncStatusType.GettingIndex;
            ProgressEvent?.Invoke();

            // Waiting here keeps the index download ahead of the setting download and the parse
            // below; Wait(token) throws OperationCanceledException if the token is cancelled.
            Task.Run(async () => { await DownloadService.DownloadFileDataIndexAsync(dir); }, token).Wait(token);

            Logger.Info("Getting Setting=" + dir);
            Status = DataSyncStatusType.GettingSetting;
            ProgressEvent?.Invoke();

            Task.Run(async () => { await DownloadService.DownloadFileDataSettingAsync(dir); }, token).Wait(token);

            // サイズを計測する
            foreach (var dataIndexes in ResponseParser.Parse(new FileExaminationRepository(EnvironmentService.GetDataIndexPath(dir), null), CommonKey))
              downloadGroupStatementCount += dataIndexes.Value.Count();
          }, token));
        }

        // Only after every index is present is the total published, so TotalDownloadCount jumps
        // from 1 to the real number of group statements.
        await Task.WhenAll(downloadIndexFileTaskList);
        TotalDownloadCount = downloadGroupStatementCount;

        Logger.Info("DifferenceCheck=LocalDirs, RemoteDirs");
        Logger.Info("RemoteDirs" + "=" + string.Join(",", dirs));
        Logger.Info("LocalDirs" + "=" + string.Join(", ", Directory.GetDirectories(dataFolderPath, "*", SearchOption.TopDirectoryOnly).Select(Path.GetFileName)));

        // Local top-level folders absent from the remote list are removed recursively; for
        // example, remote {a, b} with local a, b, c deletes only c.
        foreach (var i in Directory.GetDirectories(dataFolderPath, "*", SearchOption.TopDirectoryOnly).Where(s => !dirs.Contains(Path.GetFileName(s))))
        {
          Logger.Info("DeleteDirectory=" + i);
          Directory.Delete(i, true);
          Logger.Info("DeleteDirectory=Success");
        }

        Logger.Info("DifferenceCheck=Success");

        var downloadFileTaskList = new List<Task>();
        foreach (var dir in dirs)
        {
          // The index is parsed here, before the task is queued, so a parse or decryption error is
          // raised in Sync itself and reaches the catch blocks below.
          var repository = new FileExaminationRepository(EnvironmentService.GetDataIndexPath(dir), null);
          var index = ResponseParser.Parse(repository, CommonKey);
          downloadFileTaskList.Add(taskFactory.StartNew(() =>
          {
            foreach (var dataIndexes in index)
            {
              foreach (var groupStatement in (JObject)dataIndexes.Value)
              {
                // Leaving with return ends only this directory's task; the run still sends the
                // notification and raises CompleteEvent afterwards.
                if (!Enabled)
                  return;

                var groupStatementId = groupStatement.Key;
                // A missing "hash" value yields null, which selects the removal case below.
                var dataHash = (string)groupStatement.Value["hash"];
                var dataPartedFilePath = EnvironmentService.GetDataPartedPath(dir, groupStatementId);
                // With no local file the local hash is null, so any non-null remote hash triggers
                // a download.
                var localDataHash = File.Exists(dataPartedFilePath) ? ResponseParser.Hash(new FileExaminationRepository(dataPartedFilePath)) : null;

                if (dataHash == null)
                {
                  Status = DataSyncStatusType.Remove;
                  Logger.Info(groupStatementId + ": Require remove");
                  if (File.Exists(dataPartedFilePath)) File.Delete(dataPartedFilePath);
                }
                else if (dataHash != localDataHash)
                {
                  Status = DataSyncStatusType.Download;

                  Stopwatch sw = new Stopwatch();
                  sw.Start();
                  Logger.Info(groupStatementId + ": Require download");
                  DownloadService.DownloadFile(dir + "/" + groupStatementId);
                  sw.Stop();
                  long bytes = new FileInfo(dataPartedFilePath).Length;
                  // Bytes divided by milliseconds gives about kilobytes per second, e.g. 2,000,000
                  // bytes in 500 ms logs 4000; Math.Max keeps a 0 ms download from dividing by
                  // zero.
                  Logger.Info(groupStatementId + ": download speed " + (bytes / Math.Max(1L, sw.ElapsedMilliseconds)) + "KB/s");

                  // data-indexファイルに記載するhashと実際に算出するhashの値が一致しない場合はエラーになるようにした
                  var calculatedValue = ResponseParser.Hash(new FileExaminationRepository(dataPartedFilePath));
                  // A mismatch faults this task; Task.WhenAll rethrows it and the general catch
                  // passes it to ErrorEvent, so no completion event follows.
                  if (dataHash != calculatedValue)
                  {
                    throw new CbtException(CbtExceptionType.InvalidDataPartHash, "data-indexのhashと実際のdata-partedのhashの値が異なるため同期を停止しました。");
                  }
                }
                else if (dataHash == localDataHash)
                {
                  Status = DataSyncStatusType.Hash;
                  Logger.Info("valid hash: " + groupStatementId);
                }

                // Counted for every outcome (removed, downloaded or already valid), so at the end
                // DownloadedCount equals the parsed total when nothing stopped early.
                DownloadedCount++;
                ProgressEvent?.Invoke();
              }
            }
          }, token));
        }

        // The notification is sent only after every directory task has finished without an error.
        await Task.WhenAll(downloadFileTaskList);

        // サービス管理契約学習者に通知
        var notificationService = new ClientNotificationService(BaseUrl, MacAddress);
        await notificationService.NotifyDownloadAsync();

        CompleteEvent?.Invoke();
      }
      catch (System.Security.Cryptography.CryptographicException e)
      {
        // Decryption failures from parsing or hashing are wrapped with the CantDecryptFile type so
        // handlers can tell them apart from other errors.
        ErrorEvent?.Invoke(new CbtException(CbtExceptionType.CantDecryptFile, e));
      }
      catch (Exception e)
      {
        ErrorEvent?.Invoke(e);
      }
    }

    /// <summary>
    /// 基幹連携用
    /// </summary>
    public async Task SyncOne(string dir)
    {
      // Unlike Sync, this returns a Task, so exceptions, including a hash mismatch, go to the
      // awaiting caller rather than to ErrorEvent.
      TotalDownloadCount = 1;
      DownloadedCount = 0;

      var dataFolderPath = EnvironmentService.GetDataFolder();
      Directory.CreateDirectory(dataFolderPath);

      ProgressEvent?.Invoke();

      var downloadGroupStatementCount = 0;

      CreateDirectory(Path.Combine(dataFolderPath, dir));

      Logger.Info("Getting Index=" + dir);
      Status = DataSyncStatusType.GettingIndex;
      ProgressEvent?.Invoke();
      await DownloadService.DownloadFileDataIndexAsync(dir);

      Logger.Info("Getting Setting=" + dir);
      Status = DataSyncStatusType.GettingSetting;
      ProgressEvent?.Invoke();
      await DownloadService.DownloadFileDataSettingAsync(dir);

      // サイズを計測する
      foreach (var dataIndexes in ResponseParser.Parse(new FileExaminationRepository(EnvironmentService.GetDataIndexPath(dir), null), CommonKey))
        downloadGroupStatementCount += dataIndexes.Value.Count();

      // The index is parsed again below rather than reusing the counting pass.
      TotalDownloadCount = downloadGroupStatementCount;

      var index = ResponseParser.Parse(new FileExaminationRepository(EnvironmentService.GetDataIndexPath(dir), null), CommonKey);
      // Here each group statement gets its own task, with up to ten running at once, instead of
      // one task per directory.
      var factory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(10));
      var taskList = new List<Task>();
      // downloadFileは部分一致で取得できるようだ
      // c4この部分がかぶっている場合エラーになったのでキャンセレーショントークンで処理を停止できるようにした
      var cancellationTokenSource = new CancellationTokenSource();
      var cancellationToken = cancellationTokenSource.Token;
      foreach (var dataIndexes in index)
      {
        foreach (var groupStatement in (JObject)dataIndexes.Value)
        {
          // Passing cancellationToken to StartNew means tasks still queued when the source is
          // cancelled never run their body.
          var task = factory.StartNew(() =>
          {
            if (!Enabled)
              return;

            // Tasks that start after another download has failed stop here instead of starting
            // more downloads.
            cancellationToken.ThrowIfCancellationRequested();

            var groupStatementId = groupStatement.Key;
            var dataHash = (string)groupStatement.Value["hash"];
            var dataPartedFilePath = EnvironmentService.GetDataPartedPath(dir, groupStatementId);
            var localDataHash = File.Exists(dataPartedFilePath) ? ResponseParser.Hash(new FileExaminationRepository(dataPartedFilePath)) : null;

            if (dataHash == null)
            {
              Status = DataSyncStatusType.Remove;
              Logger.Info(groupStatementId + ": Require remove");
              if (File.Exists(dataPartedFilePath))
                File.Delete(dataPartedFilePath);
            }
            else if (dataHash != localDataHash)
            {
              Status = DataSyncStatusType.Download;

              Stopwatch sw = new Stopwatch();
              sw.Start();
              Logger.Info(groupStatementId + ": Require download");
              try
              {
                Task.Run(async () => { await DownloadService.DownloadFileAsync(dir + "/" + groupStatementId); }, cancellationToken).Wait(cancellationToken);
              }
              catch (AggregateException exception)
              {
                // Cancelling first stops the remaining queued tasks, then the flattened exception
                // faults this task.
                cancellationTokenSource?.Cancel();
                throw exception.Flatten();
              }
              sw.Stop();
              var bytes = new FileInfo(dataPartedFilePath).Length;
              Logger.Info(groupStatementId + ": download speed " + (bytes / Math.Max(1L, sw.ElapsedMilliseconds)) + "KB/s");

              // data-indexファイルに記載するhashと実際に算出するhashの値が一致しない場合はエラーになるようにした
              var calculatedValue = ResponseParser.Hash(new FileExaminationRepository(dataPartedFilePath));
              if (dataHash != calculatedValue)
              {
                throw new CbtException(CbtExceptionType.InvalidDataPartHash, "data-indexのhashと実際のdata-partedのhashの値が異なるため同期を停止しました。");
              }
            }
            else if (dataHash == localDataHash)
            {
              Status = DataSyncStatusType.Hash;
              Logger.Info("valid hash: " + groupStatementId);
            }

            // This counter is incremented from up to ten tasks at the same time.
            DownloadedCount++;
            ProgressEvent?.Invoke();
          }, cancellationToken);
          taskList.Add(task);
        }
      }

      try
      {
        await Task.WhenAll(taskList.ToArray());
      }
      catch (AggregateException e)
      {
        cancellationTokenSource?.Dispose();
        throw e.Flatten();
      }

      // The source is disposed only once every task has finished, so no running task still reads
      // the token.
      cancellationTokenSource.Dispose();

      // サービス管理契約学習者に通知
      var notificationService = new ClientNotificationService(BaseUrl, MacAddress);
      await notificationService.NotifyDownloadAsync();

      CompleteEvent?.Invoke();
    }

    /// <summary>
    /// 旧有料ダウンロードフォーマット対応
    /// </summary>
    public async void LegacySync()
    {
      try
      {
        TotalDownloadCount = 0;
        DownloadedCount = 0;

        // Stale folders are looked up under the product folder, while index and part paths still
        // come from EnvironmentService.
        var localDir = EnvironmentService.GetProductFolder();
        CreateDirectory(localDir);

        //　全の配信対象のディレクトリ名を取得する
        var dirs = await DownloadService.GetDirsAsync();

        var downloadGroupStatementCount = 0;
        // Directories are prepared one after another here; each index is downloaded and counted
        // before the next begins.
        foreach (var dir in dirs)
        {
          CreateDirectory(Path.Combine(localDir, dir));

          await DownloadService.DownloadFileDataIndexAsync(dir);
          await DownloadService.DownloadFileDataSettingAsync(dir);
          var files = ResponseParser.Parse(new FileExaminationRepository(EnvironmentService.GetDataIndexPath(dir), null), CommonKey);

          foreach (var i in files)
          {
            downloadGroupStatementCount += i.Value.Count();
          }
        }

        TotalDownloadCount = downloadGroupStatementCount;
        Logger.Info("DifferenceCheck=LocalDirs, RemoteDirs");
        Logger.Info("RemoteDirs" + "=" + dirs);
        Logger.Info("LocalDirs" + "=" + Directory.GetDirectories(localDir, "*", SearchOption.TopDirectoryOnly).Select(Path.GetFileName));

        foreach (var i in Directory.GetDirectories(localDir, "*", SearchOption.TopDirectoryOnly).Where(s => !dirs.Contains(Path.GetFileName(s))))
        {
          Logger.Info("DeleteDirectory=" + i);
          Directory.Delete(i, true);
          Logger.Info("DeleteDirectory=Success");
        }

        Logger.Info("DifferenceCheck=Success");

        foreach (var dir in dirs)
        {
          var repository = new FileExaminationRepository(EnvironmentService.GetDataIndexPath(dir), null);
          var index = ResponseParser.Parse(repository, CommonKey);
          // Only one task is queued per directory, so the items in a directory are handled one at
          // a time despite the scheduler's limit.
          var factory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(10));
          await Task.WhenAll(new List<Task>
          {
            factory.StartNew(() =>
            {
              foreach (var dataIndexes in index)
              {
                foreach (var groupStatement in (JObject)dataIndexes.Value)
                {
                  var groupStatementId = groupStatement.Key;
                  var dataHash = (string)groupStatement.Value["data_hash"];
                  var dataPartedFilePath = EnvironmentService.GetDataPartedPath(dir, groupStatementId);
                  var localDataHash = File.Exists(dataPartedFilePath) ? ResponseParser.DataHash(new FileExaminationRepository(dataPartedFilePath)) : null;

                  if (dataHash == null)
                  {
                    Status = DataSyncStatusType.Remove;
                    Logger.Info(groupStatementId + ": Require remove");
                    if (File.Exists(dataPartedFilePath)) File.Delete(dataPartedFilePath);
                  }
                  else if (dataHash != localDataHash)
                  {
                    Status = DataSyncStatusType.Download;

                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    Logger.Info(groupStatementId + ": Require download");
                    DownloadService.DownloadFile(dir + "/" + groupStatementId);
                    sw.Stop();
                    var bytes = new FileInfo(dataPartedFilePath).Length;
                    Logger.Info(groupStatementId + ": download speed " + (bytes / Math.Max(1L, sw.ElapsedMilliseconds)) + "KB/s");
                  }
                  else if (dataHash == localDataHash)
                  {
                    Status = DataSyncStatusType.Hash;
                    Logger.Info("valid hash: " + groupStatementId);
                  }

                  DownloadedCount++;
                  ProgressEvent?.Invoke();
                }
              }
            }),
          }.ToArray());

          // サービス管理契約学習者に通知
          var notificationService = new ClientNotificationService(BaseUrl, MacAddress);
          // The notification is sent once per directory, right after that directory's items
          // finish, not once per run.
          await notificationService.NotifyDownloadAsync();
        }

        CompleteEvent?.Invoke();
      }
      catch (System.Security.Cryptography.CryptographicException e)
      {
        ErrorEvent?.Invoke(new CbtException(CbtExceptionType.CantDecryptFile, e));
      }
      catch (Exception e)
      {
        ErrorEvent?.Invoke(e);
      }
    }

    /// <summary>
    /// Directory.CreateDirectory does nothing for an existing folder; any failure is rethrown as
    /// CantCreateDirectory so callers see one exception type.
    /// </summary>
    private void CreateDirectory(string path)
    {
      try
      {
        Directory.CreateDirectory(path);
      }
      catch (Exception e)
      {
        throw new CbtException(CbtExceptionType.CantCreateDirectory, e);
      }
    }
  }
}
