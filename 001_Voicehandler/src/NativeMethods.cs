/*
 * Declares the P/Invoke entry points of the Ogg and Vorbis C libraries, all with the cdecl
 * convention. Each ref parameter passes a managed struct by reference, so the native code fills
 * and updates it in place and its layout must match the native one. The libraries expect a fixed
 * order: info init with encode_init_vbr, comment init, analysis and block init, headerout and
 * stream init. Then each chunk goes through buffer, wrote, the blockout, analysis and bitrate
 * loop, and packetin with pageout. The clear calls come last: stream, block, dsp, comment, info.
 */
using System;
using System.Runtime.InteropServices;
using Voicehandler;

namespace VoiceHandler
{
    /// <summary>
    /// The libogg, libvorbis and libvorbisenc calls that GenerateSpeech.EncodeToOgg makes. The
    /// DLLs have to sit beside the executable.
    /// </summary>
    static class NativeMethods
    {
        // libogg
        [DllImport("libogg", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_init(ref ogg_stream_state os, int serialno);

        [DllImport("libogg", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_packetin(ref ogg_stream_state os, ref ogg_packet op);

        [DllImport("libogg", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_pageout(ref ogg_stream_state os, ref ogg_page og);

        [DllImport("libogg", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_flush(ref ogg_stream_state os, ref ogg_page og);

        /// <summary>
        /// Nonzero once the page holding the end-of-stream packet has come out, which is where an
        /// encode loop stops writing pages.
        /// </summary>
        [DllImport("libogg", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_page_eos(ref ogg_page og);

        [DllImport("libogg", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_clear(ref ogg_stream_state os);

        // libvorbis
        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_info_init(ref vorbis_info vi);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_init(ref vorbis_comment vc);

        /// <summary>
        /// Both strings are marshaled as null-terminated ANSI strings.
        /// </summary>
        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void vorbis_comment_add_tag(ref vorbis_comment vc, string tag, string contents);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_block_init(ref vorbis_dsp_state v, ref vorbis_block vb);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_init(ref vorbis_dsp_state v, ref vorbis_info vi);

        /// <summary>
        /// Fills three packets, the identification, comment and codebook headers, which go into the
        /// Ogg stream before any audio packet.
        /// </summary>
        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_headerout(ref vorbis_dsp_state v, ref vorbis_comment vc, ref ogg_packet op, ref ogg_packet op_comm, ref ogg_packet op_code);

        /// <summary>
        /// Returns a pointer to an array of per-channel float buffers, each with room for vals
        /// samples.
        /// </summary>
        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr vorbis_analysis_buffer(ref vorbis_dsp_state v, int vals);

        /// <summary>
        /// Reports how many samples were written into the buffer; a count of 0 marks the end of the
        /// input.
        /// </summary>
        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_wrote(ref vorbis_dsp_state v, int vals);

        /// <summary>
        /// Returns 1 while a block is ready, so it is called in a loop after each wrote.
        /// </summary>
        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_blockout(ref vorbis_dsp_state v, ref vorbis_block vb);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis(ref vorbis_block vb, ref ogg_packet op);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_bitrate_addblock(ref vorbis_block vb);

        /// <summary>
        /// Returns nonzero while a packet is ready, so it is looped after vorbis_bitrate_addblock.
        /// </summary>
        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_bitrate_flushpacket(ref vorbis_dsp_state vd, ref ogg_packet op);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_block_clear(ref vorbis_block vb);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_dsp_clear(ref vorbis_dsp_state v);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_clear(ref vorbis_comment vc);

        [DllImport("libvorbis", CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_info_clear(ref vorbis_info vi);

        // libvorbisenc
        [DllImport("libvorbisenc", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_init_vbr(ref vorbis_info vi, int channels, int rate, float base_quality);
    }
}
