/*
 * Turns a ResultResponse into page images and prints them. The constructor renders each SVG
 * string, or the first page of a PDF, into an ImageSource in List; any other Type leaves List
 * empty. Print sends one fixed page per image to the default printer and, on success, runs
 * CloseCommand, which raises CloseEvent for the owner to close the view. BitmapHelper converts
 * System.Drawing bitmaps and raw BGRA bytes into frozen WPF BitmapSources.
 */
using DalnoDex.Common.Utils;
using DalnoDex.Core.Models.Result;
using DalnoDex.Core.Utils;
using PdfiumViewer;
using Reactive.Bindings;
using Svg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;

namespace DalnoDex.Common.ViewModels
{
    public class ResultViewModel: ViewModelBase
    {
        public ResultViewModel(ResultResponse resultResponse)
        {
            if (resultResponse.Type == "svg")
            {
                foreach (var svg in resultResponse.Value)
                {
                    var svgDocument = SvgDocument.FromSvg<SvgDocument>(svg);
                    // Width and height are truncated to whole numbers and then doubled, so a
                    // 400.7-wide SVG renders 800 pixels wide.
                    var bitmap = new System.Drawing.Bitmap((int)(float)svgDocument.Width * 2, (int)(float)svgDocument.Height * 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    svgDocument.Draw(bitmap);
                    var stream = new MemoryStream();
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    // Save leaves the stream at its end, so it is rewound before the BitmapImage
                    // reads it.
                    stream.Position = 0;
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                    List.Add(bitmapImage);
                }
            }
            else if (resultResponse.Type == "pdf")
            {
                using (var stream = new MemoryStream(resultResponse.Bytes))
                {
                    var pdf = PdfDocument.Load(stream);
                    // Only page 0 is rendered, even when the PDF has more pages.
                    var size = pdf.PageSizes[0];
                    var scale = 5;
                    // Pixel size and DPI are both multiplied by 5, so 96 DPI becomes 480 and a
                    // page 595 units wide renders 2975 pixels wide.
                    var bitmap = BitmapHelper.ToBitmapSource(pdf.Render(0, (int)size.Width * scale, (int)size.Height * scale, 96 * scale, 96 * scale, true));
                    List.Add(bitmap);
                }
            }

            PrintCommand.Subscribe(_ => Print());
            CloseCommand.Subscribe(_ => CloseEvent?.Invoke());
        }

        public delegate void CloseMethodDelegate();
        public event CloseMethodDelegate CloseEvent;


        public List<ImageSource> List { get; } = new List<ImageSource>();

        public ReactiveCommand PrintCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public void Initialize()
        {
        }

        private void Print()
        {
            try
            {
                // Every image goes into one FixedDocument on the default queue with its default
                // ticket, so it prints as a single job.
                LocalPrintServer printServer = new LocalPrintServer();
                PrintQueue printQueue = printServer.DefaultPrintQueue;
                XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printQueue);
                PrintTicket ticket = printQueue.DefaultPrintTicket;
                PageImageableArea area = printQueue.GetPrintCapabilities(ticket).PageImageableArea;
                FixedDocument document = new FixedDocument();

                foreach (ImageSource image in List)
                {
                    Image img = new Image();
                    img.Source = image;
                    // Each image gets this fixed size whatever the size of its source or the page.
                    img.Width = 793;
                    img.Height = 1122;

                    FixedPage page = new FixedPage()
                    {
                        Width = area.ExtentWidth + area.OriginWidth,
                        Height = area.ExtentHeight + area.OriginHeight
                    };

                    page.Children.Add(img);
                    PageContent pageContent = new PageContent();
                    pageContent.Child = page;
                    document.Pages.Add(pageContent);
                }

                xpsDocumentWriter.Write(document, ticket);

                MessageBoxUtil.Show($"受験ログイン情報・メモ用紙を含む貸与物は受付にすべて返却してください。\n返却がない場合、試験問題の盗難という違反行為に該当し、損害賠償を請求される可能性があります。\n\n{List.Count}枚印刷されました。\n次の画面でログアウトを押したあと、受付までお越しください。", "成功", MessageBoxButton.OK, MessageBoxUtilStatus.Success);
                // CloseCommand is only executed after a successful write, so after a failure the
                // view stays open and Print can be run again.
                CloseCommand.Execute();
            }
            catch (Exception e)
            {
                // Any exception from printing is logged and shown as a warning instead of being
                // thrown to the command.
                Logger.Exception(e);
                MessageBoxUtil.Show($"印刷に失敗しました", "失敗", MessageBoxButton.OK, MessageBoxUtilStatus.Warning);
            }
        }

    }

    class BitmapHelper
    {
        public static BitmapSource ToBitmapSource(System.Drawing.Image image)
        {
            // Any image that is not a System.Drawing.Bitmap becomes null through the as cast, and
            // the overload below then returns null.
            return ToBitmapSource(image as System.Drawing.Bitmap);
        }

        public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null) return null;
            using (var clone = (System.Drawing.Bitmap)bitmap.Clone())
            {
                // GetHbitmap creates a GDI handle that WPF copies from; DeleteObject then frees
                // it, because without that each call would leak a GDI object.
                var handle = clone.GetHbitmap();
                var source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    handle,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

                NativeMethods.DeleteObject(handle);

                // Freezing makes the source read-only and usable from any thread.
                source.Freeze();
                return source;
            }
        }

        public static BitmapSource ToBitmapSource(byte[] bytes, int width, int height, int dpiX, int dpiY)
        {
            var source = System.Windows.Media.Imaging.BitmapSource.Create(
                width,
                height,
                dpiX,
                dpiY,
                System.Windows.Media.PixelFormats.Bgra32,
                null,
                bytes,
                width * 4);

            source.Freeze();
            return source;
        }
    }
}
