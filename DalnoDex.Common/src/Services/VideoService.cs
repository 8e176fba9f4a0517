/*
 * Plays video through one MediaElement that is attached later and shared through the static
 * Current instance. Play requests made before an element is attached are kept and started on
 * attach. Byte arrays are written to a temporary .wmv file, which is deleted when playback ends. A
 * 10 ms DispatcherTimer reports playback progress through Elapsed as a fraction of the duration.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalnoDex.Core.Services.Environment;

namespace DalnoDex.Common.Services;

public class VideoService
{
    public delegate void ElapsedMethodDelegate(double position);

    public static VideoService Current = new VideoService();
    private MediaElement? _mediaElement;
    private Uri? _uri = null;
    private bool _isDeleteAfterPlay;
    private string? _path;
    private double _volume = 0;

    public IEnvironmentService? EnvironmentService { get; set; }
    public VideoService()
    {
        // The timer runs on the dispatcher of the thread that first creates the instance and is
        // never stopped.
        var timer = new DispatcherTimer() {
            Interval = TimeSpan.FromMilliseconds(10)
        };
        timer.Tick += (sender, args) =>
        {
            Elapsed?.Invoke(MediaPosition());
        };
        timer.Start();
    }

    public double Volume
    {
        get { return _volume; }
        // The volume is stored even without an element, so it can be applied when one is attached.
        set {
            _volume = value;
            if(MediaElement != null)
            {
                MediaElement.Volume = value;
            }
        }
    }

    public MediaElement? MediaElement
    {
        get => _mediaElement;
        // Each assignment adds a MediaEnded handler, so assigning the same element twice makes it
        // handle the end twice.
        set
        {
            _mediaElement = value;
            if (_mediaElement == null) return;
            _mediaElement.Volume = _volume;
            _mediaElement.LoadedBehavior = MediaState.Manual;
            _mediaElement.MediaEnded += (sender, args) =>
            {
                // Only a file written by PlayReservation(byte[]) is marked for deletion, and the
                // flag is cleared so the file is deleted only once.
                if (_isDeleteAfterPlay && _path != null && File.Exists(_path))
                {
                    File.Delete(_path);
                    _isDeleteAfterPlay = false;
                    _path = null;
                }
                
                MediaEnded?.Invoke(sender, args);
            };
            // Starts a request that was queued while no element was attached, then clears it.
            if (_uri != null)
            {
                _mediaElement.Source = _uri;
                _mediaElement.Play();

            }
            _uri = null;
        }
    }

    /// <summary>
    /// Returns a position between 0 and 1, for example 0.25 at 30 s into a 120 s video. It returns
    /// 0 when there is no element or the duration is not known yet.
    /// </summary>
    public double MediaPosition()
    {
        if(_mediaElement == null) return 0;
        if(!_mediaElement.NaturalDuration.HasTimeSpan) return 0;
        return _mediaElement.Position.TotalMilliseconds / _mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
    }

    public event ElapsedMethodDelegate? Elapsed;
    public event RoutedEventHandler? MediaEnded;

    public void PlayReservation(Uri uri)
    {
        // Without an element, only the latest request is kept and later ones replace it.
        if (_mediaElement == null)
        {
            _uri = uri;
            return;
        }
        // Invoke runs on the element's own UI thread, because a MediaElement can only be touched
        // there.
        _mediaElement.Dispatcher.Invoke(new Action( () =>
        {
            _mediaElement.Source = uri;
            _mediaElement.Play();
        }));
    }

    public void PlayReservation(byte[] bytes)
    {
        // Needs EnvironmentService to be set first. The random file name gives each call its own
        // temp file.
        var mediaFileName = Path.GetRandomFileName() + ".wmv";
        var path = EnvironmentService.GetTempFilePath(mediaFileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
        var uri = new Uri(path, UriKind.Absolute);
        PlayReservation(uri);
        // These flags are set after playback has been requested, and they only affect the
        // MediaEnded handler.
        _path = path;
        _isDeleteAfterPlay = true;
    }
    public void Clear()
    {
        // Stops and detaches the element on its thread. Later Uri requests are queued again until
        // a new element is assigned.
        _mediaElement?.Dispatcher.Invoke(new Action(() =>
        {
            _mediaElement?.Stop();
            _mediaElement = null;
        }));
    }
}
