using System;
using System.Security;

namespace Voicehandler
{
    /// <summary>
    /// Managed copy of a native record. Field order and types must match the native layout exactly,
    /// or marshalled reads are misaligned.
    /// </summary>
    public struct OggVorbis_File
    {
        public IntPtr datasource; /* Pointer to a FILE *, etc. */
        public int seekable;
        /// <summary>
        /// Int64 matches a native 64-bit offset type; using int would shift every later field.
        /// </summary>
        public Int64 offset;
        public Int64 end;
        public ogg_sync_state oy;

        /* If the FILE handle isn't seekable (eg, a pipe), only the current
           stream appears */
        public int links;
        public IntPtr offsets;
        public IntPtr dataoffsets;
        public IntPtr serialnos;
        public IntPtr pcmlengths; /* overloaded to maintain binary
                                     compatibility; x2 size, stores both
                                     beginning and end values */
        public IntPtr vi;
        public IntPtr vc;

        /* Decoding working state local storage */
        public Int64 pcm_offset;
        public int ready_state;
        public int current_serialno;
        public int current_link;

        public double bittrack;
        public double samptrack;

        public ogg_stream_state os; /* take physical pages, weld into a logical
                                     stream of packets */
        public vorbis_dsp_state vd; /* central working state for the packet->PCM
                                        decoder */
        public vorbis_block vb; /* local working space for packet->PCM decode */

        /// <summary>
        /// Stored by value at the end of the record, matching the native layout.
        /// </summary>
        public ov_callbacks callbacks;
    }

    /// <summary>
    /// The order must be read, seek, close, tell, matching the native callback table.
    /// </summary>
    public struct ov_callbacks
    {
        public _read_func read_func; 
        public _seek_func seek_func; 
        public _close_func close_func; 
        public _tell_func tell_func; 
    }

    #region callbacks
    /// <summary>
    /// The size and nmemb arguments are IntPtr so they match a native pointer-sized count on both
    /// 32-bit and 64-bit builds.
    /// </summary>
    public delegate uint _read_func(IntPtr ptr, IntPtr size, IntPtr nmemb, IntPtr datasource);
    public delegate int _seek_func(IntPtr datasource, Int64 offset, int whence);
    public delegate int _close_func(IntPtr datasource);
    public delegate int _tell_func(IntPtr datasource);
    #endregion

    public struct alloc_chain
    {
        public IntPtr ptr;
        public IntPtr next;
    }

    public struct ovectl_ratemanage_arg
    {
        public int    management_active;

        public int    bitrate_hard_min;
        public int    bitrate_hard_max;
        public double bitrate_hard_window;

        public int    bitrate_av_lo;
        public int    bitrate_av_hi;
        public double bitrate_av_window;
        public double bitrate_av_window_center;
    }

    public struct ovectl_ratemanage2_arg
    {
        public int management_active;

        public int    bitrate_limit_min_kbps;
        public int    bitrate_limit_max_kbps;
        public int    bitrate_limit_reservoir_bits;
        public double bitrate_limit_reservoir_bias;

        public int    bitrate_average_kbps;
        public double bitrate_average_damping;
    }

    public struct ogg_iovec_t
    {
        public IntPtr iov_base;
        public uint iov_len;
    }

    public struct ogg_page
    {
        public IntPtr header;
        public int header_len;
        public IntPtr body;
        public int body_len;
    }

    /// <summary>
    /// unsafe is needed for the fixed buffer, which keeps the 282-byte array inline instead of as a
    /// reference.
    /// </summary>
    public unsafe struct ogg_stream_state
    {
        public IntPtr body_data;    /* bytes from packet bodies */
        public int body_storage; /* storage elements allocated */
        public int body_fill;    /* elements stored; fill mark */
        public int body_returned; /* elements of fill returned */

        public IntPtr lacing_vals;  /* The values that will go to the segment table */
        public IntPtr granule_vals; /* granulepos values for headers. Not compact
                                   this way, but it is simple coupled to the
                                   lacing fifo */
        public int lacing_storage;
        public int lacing_fill;
        public int lacing_packet;
        public int lacing_returned;

        public fixed byte header[282];

        public int header_fill;

        public int e_o_s;     /* set when we have buffered the last packet in the
                                   logical bitstream */
        public int b_o_s;     /* set after we've written the initial page
                                   of a logical bitstream */
        public int serialno;
        public int pageno;
        /// <summary>
        /// long in C# is always 64 bits, matching a native 64-bit field.
        /// </summary>
        public long packetno;  /* sequence number for decode; the framing
                                   knows where there's a hole in the data,
                                   but we need coupling so that the codec
                                   (which is in a seperate abstraction
                                   layer) also knows about the gap */
        public long granulepos;
    }

    public struct ogg_sync_state
    {
        public IntPtr data;
        public int storage;
        public int fill;
        public int returned;

        public int unsynced;
        public int headerbytes;
        public int bodybytes;
    }
    public struct ogg_packet
    {
        public IntPtr packet;
        public int bytes;
        public int b_o_s;
        public int e_o_s;

        public long granulepos;

        public long packetno;     /* sequence number for decode; the framing
                                     knows where there's a hole in the data,
                                     but we need coupling so that the codec
                                     (which is in a seperate abstraction
                                     layer) also knows about the gap */
    }

    public struct oggpack_buffer
    {
        public int endbyte;
        public int endbit;

        public IntPtr buffer;      /* caller provided buffer */
        public IntPtr ptr;         /* write pointer */
        public int storage;
    }

    public struct vorbis_info
    {
        public int version;
        public int channels;
        public int rate;

        public int bitrate_upper;
        public int bitrate_nominal;
        public int bitrate_lower;
        public int bitrate_window;

        public IntPtr codec_setup;
    }

    public struct vorbis_dsp_state
    {
        public int analysisp;
        public IntPtr vi;

        public IntPtr pcm;
        public IntPtr pcmret;
        public int pcm_storage;
        public int pcm_current;
        public int pcm_returned;

        public int preextrapolate;
        public int eofflag;

        public int lW;
        public int W;
        public int nW;
        public int centerW;

        public long granulepos;
        public long sequence;

        public long glue_bits;
        public long time_bits;
        public long floor_bits;
        public long res_bits;

        public IntPtr backend_state;
    }

    public struct vorbis_block
    {
        public IntPtr pcm;       /* this is a pointer into local storage */
        public oggpack_buffer opb;

        public int lW;
        public int W;
        public int nW;
        public int pcmend;
        public int mode;

        public int eofflag;
        public long granulepos;
        public long sequence;
        public IntPtr vd; /* For read-only access of configuration */

        public IntPtr localstore;
        public int localtop;
        public int localalloc;
        public int totaluse;
        public IntPtr reap;

        /* bitmetrics for the frame */
        public int glue_bits;
        public int time_bits;
        public int floor_bits;
        public int res_bits;

        public IntPtr @internal;
    }

    public struct vorbis_comment
    {
        public IntPtr user_comments;
        public IntPtr comment_lengths;
        public int comments;
        public IntPtr vendor;
    }

    /// <summary>
    /// The filter callback that ov_read_filter takes; pcm is passed by reference as a native pointer.
    /// </summary>
    public delegate void _filter_func(ref IntPtr pcm, int channels, int samples, IntPtr filter_param);

    public delegate void MethodInvoker();
}
