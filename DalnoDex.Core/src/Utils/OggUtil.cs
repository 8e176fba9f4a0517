using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// Encodes a 16-bit PCM WAV file to Ogg Vorbis by driving libvorbis and libogg through
    /// VorbisInterop. One set of overloads takes a VBR quality and the other takes a target
    /// bitrate.
    /// </summary>
    public class OggUtil
    {
        /// <summary>
        /// Runs the quality-based encode on a thread-pool thread at the default quality of 0.5.
        /// </summary>
        public static Task EncodeAsync(string infile, string outfile)
        {
            return Task.Run(() => { Encode(infile, outfile); });
        }

        /// <summary>
        /// Creates outfile, or overwrites it if it exists, and then encodes into it.
        /// </summary>
        public static void Encode(string infile, string outfile, float quality = 0.5f)
        {
            var outStream = File.Create(outfile);
            Encode(infile, outStream, quality);
            outStream.Close();
        }

        /// <summary>
        /// The input should be mono 44.1 kHz audio, because the encoder is set to one channel at
        /// 44100 Hz and samples are passed in unchanged.
        /// </summary>
        public static void Encode(string infile, Stream outStream, float quality = 0.5f)
        {
            // Caller-owned storage for the native vorbis_info, dsp state, block, stream state,
            // comment, page and packet structs. Each block must be at least as large as the struct
            // it holds.
            IntPtr cvi = Marshal.AllocHGlobal(64);
            IntPtr cc = Marshal.AllocHGlobal(256);
            IntPtr cb = Marshal.AllocHGlobal(256);
            IntPtr cos = Marshal.AllocHGlobal(512);
            IntPtr ccom = Marshal.AllocHGlobal(32);
            IntPtr cog = Marshal.AllocHGlobal(32);
            IntPtr cp = Marshal.AllocHGlobal(64);

            try
            {
            using (var reader = new WaveFileReader(infile))
            {
                // Turns 16-bit samples into floats in the range -1 to 1, which is the form the
                // analysis buffer takes.
                var pcmConverter = new Pcm16BitToSampleProvider(reader);

                // vorbis_info must be initialised before any encode-init call.
                VorbisInterop.vorbis_info_init(cvi);
                //モノラル:1、44.1KHz, 音質0.5
                if (VorbisInterop.vorbis_encode_init_vbr(cvi, 1, 44100, quality) != 0)
                {
                    throw new ApplicationException("vorbis_encode_init_vbr");
                }
                // setup_init fixes the encoder settings, and vorbis_analysis_init needs that to
                // have happened first.
                VorbisInterop.vorbis_comment_init(ccom);
                VorbisInterop.vorbis_encode_setup_init(cvi);
                if (VorbisInterop.vorbis_analysis_init(cc, cvi) != 0)
                {
                    throw new ApplicationException("vorbis_analysis_init");
                }
                if (VorbisInterop.vorbis_block_init(cc, cb) != 0)
                {
                    throw new ApplicationException("vorbis_block_init");
                }
                // Serial number of the Ogg logical stream. Any value is valid for a file that
                // holds a single stream.
                Random wRandom = new Random();
                if (VorbisInterop.ogg_stream_init(cos, wRandom.Next()) != 0)
                {
                    throw new ApplicationException("ogg_stream_init");
                }

                // Every Vorbis stream must begin with three header packets: identification,
                // comment and codebook.
                IntPtr header = Marshal.AllocHGlobal(64);
                IntPtr header_comm = Marshal.AllocHGlobal(64);
                IntPtr header_code = Marshal.AllocHGlobal(64);

                VorbisInterop.vorbis_analysis_headerout(cc, ccom, header, header_comm, header_code);
                VorbisInterop.ogg_stream_packetin(cos, header);
                VorbisInterop.ogg_stream_packetin(cos, header_comm);
                VorbisInterop.ogg_stream_packetin(cos, header_code);
                Marshal.FreeHGlobal(header);
                Marshal.FreeHGlobal(header_comm);
                Marshal.FreeHGlobal(header_code);

                // Flushing forces the headers onto their own pages, so audio data starts on a
                // fresh page.
                while (VorbisInterop.ogg_stream_flush(cos, cog) != 0)
                {
                    Write(cog, outStream);
                }


                float[] floats = new float[1024];
                bool eos = false;
                while (!eos)
                {
                    // Returns the number of floats read, at most 1024, and returns 0 only at end
                    // of input.
                    var r = pcmConverter.Read(floats, 0, 1024);
                    if (r == 0)
                    {
                        // Writing zero samples marks the end of input. The remaining audio is then
                        // drained, and the last page is flagged end-of-stream, which ends the
                        // outer loop.
                        VorbisInterop.vorbis_analysis_wrote(cc, 0);
                    }
                    else
                    {
                        // The buffer is an array with one float pointer per channel. With one
                        // channel, only the first entry is used.
                        var buffer = VorbisInterop.vorbis_analysis_buffer(cc, r);
                        IntPtr[] i = new IntPtr[1];
                        Marshal.Copy(buffer, i, 0, 1);
                        for (int j = 0; j < 1; j++)
                        {
                            IntPtr jj = i[j];
                            Marshal.Copy(floats, 0, jj, r);
                        }
                        Marshal.Copy(buffer, i, 0, 1);
                        // Tells the encoder how many samples per channel were just written.
                        VorbisInterop.vorbis_analysis_wrote(cc, r);
                    }

                    // blockout returns 1 for as long as a full block is ready for analysis.
                    while (VorbisInterop.vorbis_analysis_blockout(cc, cb) == 1)
                    {
                        VorbisInterop.vorbis_analysis(cb, IntPtr.Zero);
                        VorbisInterop.vorbis_bitrate_addblock(cb);

                        // One block can yield zero or more packets. Each packet is queued, and
                        // every page that fills up is written at once.
                        while (VorbisInterop.vorbis_bitrate_flushpacket(cc, cp) != 0)
                        {
                            VorbisInterop.ogg_stream_packetin(cos, cp);

                            while (!eos)
                            {
                                // A result of 0 means there is not yet enough data for a full
                                // page. The data stays buffered until more packets arrive.
                                int result = VorbisInterop.ogg_stream_pageout(cos, cog);
                                if (result == 0)
                                {
                                    break;
                                }
                                Write(cog, outStream);
                                // The end-of-stream page only appears after end of input has been
                                // signalled, and it stops all the loops.
                                if (VorbisInterop.ogg_page_eos(cog) != 0)
                                {
                                    eos = true;
                                }
                            }
                        }
                    }
                }

                // The native state is released in reverse order of initialisation.
                if (VorbisInterop.ogg_stream_clear(cos) != 0)
                {
                    throw new ApplicationException("ogg_stream_clear");
                }
                if (VorbisInterop.vorbis_block_clear(cb) != 0)
                {
                    throw new ApplicationException("vorbis_block_clear");
                }

                VorbisInterop.vorbis_dsp_clear(cc);
                VorbisInterop.vorbis_info_clear(cvi);

            }
            }
            finally
            {
                Marshal.FreeHGlobal(cvi);
                Marshal.FreeHGlobal(cc);
                Marshal.FreeHGlobal(cb);
                Marshal.FreeHGlobal(cos);
                Marshal.FreeHGlobal(ccom);
                Marshal.FreeHGlobal(cog);
                Marshal.FreeHGlobal(cp);
            }
        }


        /// <summary>
        /// Bitrate-based overload that creates or overwrites outfile.
        /// </summary>
        public static void Encode(string infile, string outfile, int bitrate)
        {
            var outStream = File.Create(outfile);
            Encode(infile, outStream, bitrate);
            outStream.Close();
        }

        /// <summary>
        /// Managed-bitrate encode. Only the nominal bitrate is set, in bits per second (for example
        /// 64000), and -1 leaves the maximum and minimum unset. The remaining steps match the
        /// quality-based Encode.
        /// </summary>
        public static void Encode(string infile, Stream outStream, int bitrate)
        {
            IntPtr cvi = Marshal.AllocHGlobal(64);
            IntPtr cc = Marshal.AllocHGlobal(256);
            IntPtr cb = Marshal.AllocHGlobal(256);
            IntPtr cos = Marshal.AllocHGlobal(512);
            IntPtr ccom = Marshal.AllocHGlobal(32);
            IntPtr cog = Marshal.AllocHGlobal(32);
            IntPtr cp = Marshal.AllocHGlobal(64);

            try
            {
            using (var reader = new WaveFileReader(infile))
            {
                var pcmConverter = new Pcm16BitToSampleProvider(reader);
                {
                    // using the avbr Encoding mode
                    VorbisInterop.vorbis_info_init(cvi);
                    if (VorbisInterop.vorbis_encode_init(cvi, 1, 44100, -1, bitrate, -1) != 0)
                    {
                        throw new ApplicationException("vorbis_encode_init_vbr");
                    }
                    VorbisInterop.vorbis_comment_init(ccom);
                    VorbisInterop.vorbis_encode_setup_init(cvi);
                    if (VorbisInterop.vorbis_analysis_init(cc, cvi) != 0)
                    {
                        throw new ApplicationException("vorbis_analysis_init");
                    }
                    if (VorbisInterop.vorbis_block_init(cc, cb) != 0)
                    {
                        throw new ApplicationException("vorbis_block_init");
                    }
                    Random wRandom = new Random();
                    if (VorbisInterop.ogg_stream_init(cos, wRandom.Next()) != 0)
                    {
                        throw new ApplicationException("ogg_stream_init");
                    }

                    IntPtr header = Marshal.AllocHGlobal(64);
                    IntPtr header_comm = Marshal.AllocHGlobal(64);
                    IntPtr header_code = Marshal.AllocHGlobal(64);

                    VorbisInterop.vorbis_analysis_headerout(cc, ccom, header, header_comm, header_code);
                    VorbisInterop.ogg_stream_packetin(cos, header);
                    VorbisInterop.ogg_stream_packetin(cos, header_comm);
                    VorbisInterop.ogg_stream_packetin(cos, header_code);
                    Marshal.FreeHGlobal(header);
                    Marshal.FreeHGlobal(header_comm);
                    Marshal.FreeHGlobal(header_code);

                    while (VorbisInterop.ogg_stream_flush(cos, cog) != 0)
                    {
                        Write(cog, outStream);
                    }


                    float[] floats = new float[1024];
                    bool eos = false;
                    while (!eos)
                    {
                        var r = pcmConverter.Read(floats, 0, 1024);
                        if (r == 0)
                        {
                            VorbisInterop.vorbis_analysis_wrote(cc, 0);
                        }
                        else
                        {
                            var buffer = VorbisInterop.vorbis_analysis_buffer(cc, r);
                            IntPtr[] i = new IntPtr[1];
                            Marshal.Copy(buffer, i, 0, 1);
                            for (int j = 0; j < 1; j++)
                            {
                                IntPtr jj = i[j];
                                Marshal.Copy(floats, 0, jj, r);
                            }
                            Marshal.Copy(buffer, i, 0, 1);
                            VorbisInterop.vorbis_analysis_wrote(cc, r);
                        }

                        while (VorbisInterop.vorbis_analysis_blockout(cc, cb) == 1)
                        {
                            VorbisInterop.vorbis_analysis(cb, IntPtr.Zero);
                            VorbisInterop.vorbis_bitrate_addblock(cb);

                            while (VorbisInterop.vorbis_bitrate_flushpacket(cc, cp) != 0)
                            {
                                VorbisInterop.ogg_stream_packetin(cos, cp);

                                while (!eos)
                                {
                                    int result = VorbisInterop.ogg_stream_pageout(cos, cog);
                                    if (result == 0)
                                    {
                                        break;
                                    }
                                    Write(cog, outStream);
                                    if (VorbisInterop.ogg_page_eos(cog) != 0)
                                    {
                                        eos = true;
                                    }
                                }
                            }
                        }
                    }

                    if (VorbisInterop.ogg_stream_clear(cos) != 0)
                    {
                        throw new ApplicationException("ogg_stream_clear");
                    }
                    if (VorbisInterop.vorbis_block_clear(cb) != 0)
                    {
                        throw new ApplicationException("vorbis_block_clear");
                    }

                    VorbisInterop.vorbis_dsp_clear(cc);
                    VorbisInterop.vorbis_info_clear(cvi);
                }
            }
            }
            finally
            {
                Marshal.FreeHGlobal(cvi);
                Marshal.FreeHGlobal(cc);
                Marshal.FreeHGlobal(cb);
                Marshal.FreeHGlobal(cos);
                Marshal.FreeHGlobal(ccom);
                Marshal.FreeHGlobal(cog);
                Marshal.FreeHGlobal(cp);
            }
        }


        /// <summary>
        /// Copies one ogg_page to the stream: header bytes first, then body bytes. Each field
        /// occupies one pointer-sized slot in the struct.
        /// </summary>
        private static void Write(IntPtr og, Stream stream)
        {
            IntPtr header = Marshal.ReadIntPtr(og);
            int headerLength = Marshal.ReadInt32(og, IntPtr.Size);
            IntPtr body = Marshal.ReadIntPtr(og, 2 * IntPtr.Size);
            int bodyLength = Marshal.ReadInt32(og, 3 * IntPtr.Size);

            var _byte = new byte[headerLength];
            Marshal.Copy(header, _byte, 0, headerLength);
            stream.Write(_byte, 0, headerLength);

            _byte = new byte[bodyLength];
            Marshal.Copy(body, _byte, 0, bodyLength);
            stream.Write(_byte, 0, bodyLength);
        }
    }
}
