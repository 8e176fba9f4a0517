/*
 * Declares P/Invoke entry points into the native libvorbis encoder and libogg stream libraries,
 * using the C calling convention. Every pointer refers to a native structure that the caller
 * allocates and keeps alive across calls. The usual sequence is as follows. Init info and comment,
 * then configure the encoder. Init analysis and block, then feed the header packets into the ogg
 * stream and flush. Then, per buffer of samples: fill the analysis buffer, report it as written,
 * drain blocks into packets, and page them out. Finally clear the block, analysis, info and
 * stream.
 */
using System.Runtime.InteropServices;

namespace DalnoDex.Core.Utils
{
    public class VorbisInterop
    {
        /// <summary>
        /// Prepares a caller-allocated info struct before any encoder configuration; it is released
        /// by vorbis_info_clear.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static void vorbis_info_init(System.IntPtr vorbis_info); //vi

        /// <summary>
        /// Variable-bitrate setup; quality runs from about -0.1 to 1.0; it returns 0 on success and
        /// negative on error.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_encode_init_vbr(System.IntPtr vorbis_info, int channels, int rate, float base_quality);

        /// <summary>
        /// Managed-bitrate setup in bits per second, where -1 leaves a limit unset.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_encode_init(System.IntPtr vorbis_info, int channels, int rate, int max_bitrate, int nominal_bitrate, int min_bitrate);

        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_encode_setup_init(System.IntPtr vi);

        /// <summary>
        /// Builds the analysis state from an info struct that is already configured.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_analysis_init(System.IntPtr vd, System.IntPtr vi);

        /// <summary>
        /// Binds the working block to the analysis state; the same block is reused for every
        /// blockout.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_block_init(System.IntPtr vd, System.IntPtr vb);

        /// <summary>
        /// Emits the three header packets. All three must enter the ogg stream before any audio
        /// packet.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_analysis_headerout(System.IntPtr vd, System.IntPtr vc, System.IntPtr header, System.IntPtr header_comm, System.IntPtr header_code);

        /// <summary>
        /// Reports the sample count per channel written into the buffer. Passing 0 marks end of
        /// input so the final packets drain.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_analysis_wrote(System.IntPtr vd, int vals);

        /// <summary>
        /// Returns per-channel float arrays with room for vals samples, to be filled before
        /// analysis_wrote.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static System.IntPtr vorbis_analysis_buffer(System.IntPtr vd, int vals);

        /// <summary>
        /// Returns 1 while a block is ready, so it is called in a loop after each write.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_analysis_blockout(System.IntPtr vd, System.IntPtr vb);

        /// <summary>
        /// With a null packet pointer the output goes to bitrate management, drained by the two
        /// calls below.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_analysis(System.IntPtr vb, System.IntPtr op);

        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_bitrate_addblock(System.IntPtr vb);

        /// <summary>
        /// Returns 1 for each packet produced; loop until it returns 0.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_bitrate_flushpacket(System.IntPtr vd, System.IntPtr op);

        /// <summary>
        /// The clear calls release resources in reverse order of their inits.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int vorbis_block_clear(System.IntPtr vb);

        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static void vorbis_dsp_clear(System.IntPtr vd);

        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static void vorbis_info_clear(System.IntPtr vi);

        /// <summary>
        /// The comment struct must be initialised before headerout reads it.
        /// </summary>
        [DllImport("libvorbis.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static void vorbis_comment_init(System.IntPtr vorbis_comment);


        /// <summary>
        /// The serial number identifies this logical stream within the file.
        /// </summary>
        [DllImport("libogg.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int ogg_stream_init(System.IntPtr os, int serial_number);

        [DllImport("libogg.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int ogg_stream_packetin(System.IntPtr os, System.IntPtr header);

        /// <summary>
        /// Forces out a partial page, so audio begins on a fresh page after the headers.
        /// </summary>
        [DllImport("libogg.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int ogg_stream_flush(System.IntPtr os, System.IntPtr og);

        /// <summary>
        /// Nonzero only when a full page is ready.
        /// </summary>
        [DllImport("libogg.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int ogg_stream_pageout(System.IntPtr os, System.IntPtr og);

        /// <summary>
        /// Nonzero on the final page, which ends the writing loop.
        /// </summary>
        [DllImport("libogg.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int ogg_page_eos(System.IntPtr og);

        [DllImport("libogg.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal extern static int ogg_stream_clear(System.IntPtr os);
    }
}
