/*
 * Turns the sound lines of a subject collection into spoken OGG Vorbis files, one step per timer
 * tick, while a progress label and bar follow along. BeginGenerateSpeech must run first. It stores
 * the control, output folder and mode, counts the expected sounds and starts a 1 ms
 * DispatcherTimer. Each tick of GenerateSpeechThread either advances a subject, line and sound
 * cursor or synthesizes one sound to 16-bit PCM in memory. EncodeToOgg then compresses that PCM
 * through native libvorbis and libogg calls and writes it under the output folder. The cancel
 * button sets a stop flag, and the next tick honours it by closing the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using System.Speech.Synthesis;
using VoiceHandler;

namespace Voicehandler
{
    public partial class GenerateSpeech : Window
    {
        // Members
        private SubjectCollectionControl mControl;
        /// <summary>
        /// Folder that every encoded file path is combined with.
        /// </summary>
        private string msOutputFolder;

        /// <summary>
        /// Set by the cancel button; the next tick reads it, closes the window and stops the timer.
        /// </summary>
        private volatile bool mbShouldStop = false;

        /// <summary>
        /// Number of sounds expected, summed once in BeginGenerateSpeech; only the progress display
        /// uses it.
        /// </summary>
        private volatile int mlMaxNum = 0;
        /// <summary>
        /// Sounds actually encoded so far, one per tick that reaches the synthesizer.
        /// </summary>
        private volatile int mlCount = 0;

        /// <summary>
        /// Cursor over subject, line within subject and sound within line; each tick advances the
        /// innermost one and resets it to 0 when the next outer one moves on, so the walk goes in
        /// index order.
        /// </summary>
        private volatile int mlSubject = 0;
        private volatile int mlLine = 0;
        private volatile int mlSound = 0; 

        /// <summary>
        /// When true, sounds whose HasChanged returns false are skipped without producing a file.
        /// </summary>
        private volatile bool mbChangedOnly = false;

        /// <summary>
        /// Becomes true only once the timer has stopped, letting the cancel button close the window
        /// at once instead of waiting for a tick.
        /// </summary>
        private bool mbCancelAllowed = false;

        // Methods
        public GenerateSpeech()
        {
            // Only builds the controls; no work starts until BeginGenerateSpeech is called.
            InitializeComponent();
        }

        public void BeginGenerateSpeech(SubjectCollectionControl apControl, String asOutputFolder, bool abOnlyChanged)
        {
            // Initialization
            mControl = apControl;
            msOutputFolder = asOutputFolder;
            mbChangedOnly = abOnlyChanged;

            // Progress total: for each subject and each of its lines, adds GetSoundNum with the
            // changed-only flag, whereas the tick walk uses GetSoundNum(false) to visit all
            // sounds.
            int llSubCount = mControl.GetSubjectNum();
            for (int l = 0; l < llSubCount; l++)
            {
                SubjectControl lSubject = mControl.GetSubject(l);

                int llLineCount = lSubject.GetLineNum();
                for (int a = 0; a < llLineCount; a++)
                {
                    VoiceControl lVoice = lSubject.GetLine(a);
                    mlMaxNum += lVoice.GetSoundNum(mbChangedOnly);
                }
            }

            // Shows "0 / total" before any sound is made, since mlCount starts at 0.
            mLblProgress.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                    delegate()
                    {
                        mLblProgress.Content = "Progress: " + mlCount + " / " + mlMaxNum;
                    }
                ));

            mBarProgress.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                    delegate()
                    {
                        mBarProgress.Maximum = mlMaxNum;
                        mBarProgress.Value = mlCount;
                    }
                ));

            // Start
            DispatcherTimer lTimer = new DispatcherTimer();
            // DispatcherTimer ticks run on the window's dispatcher, so sounds are produced between
            // UI events; the 1 ms interval makes ticks follow each other as fast as the dispatcher
            // allows.
            lTimer.Tick += new EventHandler(GenerateSpeechThread);
            lTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            lTimer.Start();
        }

        /// <summary>
        /// Does one unit of work per tick and returns, so the window stays responsive between
        /// sounds; cursor moves and skipped sounds each take a whole tick.
        /// </summary>
        private void GenerateSpeechThread(object sender, EventArgs e)
        {
            // Done
            int llSubjectCount = mControl.GetSubjectNum();
            // Finished when the subject cursor passes the last subject, or cancelled; both stop
            // the timer and enable Done, and a cancel also closes the window.
            if (mlSubject >= llSubjectCount || mbShouldStop)
            {
                if (mbShouldStop)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                        delegate()
                        {
                            Close();
                        }
                    ));
                }
                mbCancelAllowed = true;
                (sender as DispatcherTimer).Stop();
                mBtnDone.IsEnabled = true;
                return;
            }

            // Speak
            using (SpeechSynthesizer lSpeaker = new SpeechSynthesizer())
            {
                using (MemoryStream lStream = new MemoryStream())
                {
                    // Current
                    SubjectControl lCurrentSubject = mControl.GetSubject(mlSubject);
                    string lsSubjectName = lCurrentSubject.GetSubjectName();

                    int llLineCount = lCurrentSubject.GetLineNum();
                    // Line cursor past the end: move to the next subject and continue there on the
                    // next tick; a subject with no lines costs one tick.
                    if (mlLine >= llLineCount)
                    {
                        mlSubject++;
                        mlLine = 0;
                        return;
                    }

                    VoiceControl lCurrentLine = lCurrentSubject.GetLine(mlLine);
                    string lsFilename = lsSubjectName + "_";

                    int llSoundCount = lCurrentLine.GetSoundNum(false);
                    int llLineNumber = mlLine + 1;

                    // Line numbers are 1-based and zero-padded to three digits: mlLine 0 gives
                    // "001", mlLine 41 gives "042", and 100 or more are written unpadded, e.g.
                    // "123".
                    if (llLineNumber < 10)
                        lsFilename += "00" + llLineNumber;
                    else if (llLineNumber < 100)
                        lsFilename += "0" + llLineNumber;
                    else
                        lsFilename += llLineNumber;

                    // Done
                    if (mlSound >= llSoundCount)
                    {
                        mlLine++;
                        mlSound = 0;
                        return;
                    }

                    // Create Filename
                    Character lCharacter = lCurrentLine.GetCharacter();
                    // The character name is the third filename part; without a character that part
                    // is empty, giving a double underscore such as "Intro_001__001.ogg".
                    if (lCharacter != null)
                        lsFilename += "_" + lCharacter.msName;
                    else
                        lsFilename += "_";

                    SoundControl lSound = lCurrentLine.GetSound(mlSound);
                    // In changed-only mode an unchanged sound is passed over: the cursor moves on
                    // but mlCount stays, as no file is written.
                    if (!lSound.HasChanged() && mbChangedOnly)
                    {
                        mlSound++;
                        return;
                    }

                    string lsFilenameOrig = lsFilename + "_";
                    // Sound index padded the same way; e.g. subject "Intro", line index 0,
                    // character "Guard" and sound index 4 give "Intro_001_Guard_005.ogg".
                    int llSoundNumber = mlSound + 1;
                    if (llSoundNumber < 10)
                        lsFilenameOrig += "00" + llSoundNumber;
                    else if (llSoundNumber < 100)
                        lsFilenameOrig += "0" + llSoundNumber;
                    else
                        lsFilenameOrig += llSoundNumber;

                    // Write speech to the memory stream as raw PCM in the format EncodeToOgg reads:
                    // 22050 Hz, 16-bit, mono
                    System.Speech.AudioFormat.SpeechAudioFormatInfo info = new System.Speech.AudioFormat.SpeechAudioFormatInfo(
                        System.Speech.AudioFormat.EncodingFormat.Pcm,
                        22050,
                        16,
                        1,
                        44100,
                        2,
                        null);

                    // If the voice name cannot be selected, the exception is ignored and the fresh
                    // synthesizer's default voice speaks the line.
                    if (lCharacter != null)
                    {
                        try
                        {
                            lSpeaker.SelectVoice(lCharacter.msVoice);
                        }
                        catch
                        {
                        }
                    }

                    // Speak is synchronous, so lStream holds the complete PCM before encoding, at
                    // 44100 bytes per second (22050 samples × 2 bytes).
                    lSpeaker.SetOutputToAudioStream(lStream, info);
                    lSpeaker.Speak(lSound.GetLine());

                    // Encode PCM into an OGG Vorbis. The timer waits meanwhile, because an error box
                    // there runs the dispatcher and would start the next tick on this same sound.
                    (sender as DispatcherTimer).Stop();
                    // An existing file with the same name is replaced, because EncodeToOgg opens
                    // it with FileMode.Create.
                    EncodeToOgg(lStream, System.IO.Path.Combine(msOutputFolder, lsFilenameOrig + ".ogg"));
                    (sender as DispatcherTimer).Start();

                    // Reset
                    lSpeaker.SetOutputToNull();
                    // Rewinds and truncates the buffer after the synthesizer has been detached
                    // from it.
                    lStream.Position = 0;
                    lStream.SetLength(0);

                    // Update Progress
                    mlCount++;

                    // Only encoded sounds raise mlCount; the bar's maximum is set again together
                    // with its value.
                    mLblProgress.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                            delegate()
                            {
                                mLblProgress.Content = "Progress: " + mlCount + " / " + mlMaxNum;
                            }
                        ));

                    mBarProgress.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                            delegate()
                            {
                                mBarProgress.Maximum = mlMaxNum;
                                mBarProgress.Value = mlCount;
                            }
                        ));

                    // Next
                    mlSound++;
                }
            }
        }

        // OGG Vorbis Implementation
        #region OGG VORBIS
        unsafe void WriteBytes(BinaryWriter apFile, IntPtr apPtr, int alLength)
        {
            // Copies alLength bytes from native memory one at a time; used for ogg page headers
            // and bodies, which live in memory owned by the ogg stream state.
            byte* lByte = (byte*)apPtr.ToPointer();
            while (alLength-- > 0)
                apFile.Write(*lByte++);
        }

        /// <summary>
        /// Compresses mono 16-bit PCM, read from the start of apStream, into an OGG Vorbis file at
        /// asOutput. It sets up the encoder, writes the three header packets, then feeds samples in
        /// chunks and writes each finished page until the end-of-stream page. Errors are shown in a
        /// message box instead of being thrown.
        /// </summary>
        unsafe void EncodeToOgg(MemoryStream apStream, string asOutput)
        {
            ogg_stream_state lStreamState = new ogg_stream_state();
            ogg_page lPage = new ogg_page();
            ogg_packet lPacket = new ogg_packet();

            vorbis_info lInfo = new vorbis_info();
            vorbis_dsp_state lDSP = new vorbis_dsp_state();
            vorbis_block lBlock = new vorbis_block();

            vorbis_comment lComment = new vorbis_comment();

            // Samples per channel requested from vorbis_analysis_buffer; each pass fills at most
            // half of it.
            const int BUFSIZE = 1024;

            // Setup: the stream holds raw 16-bit mono PCM from its start, with no header
            apStream.Position = 0;
            // Byte count of the PCM; llDataSize / 2 is the sample count, e.g. 44100 bytes give
            // 22050 samples, one second.
            int llDataSize = (int)(apStream.Length - apStream.Position);

            NativeMethods.vorbis_info_init(ref lInfo);

            // Mono, 22050 Hz, VBR quality 0.4 on libvorbis's -0.1 to 1.0 scale; a nonzero return
            // is an error, and the method returns before any file is created.
            int llSetUp = NativeMethods.vorbis_encode_init_vbr(ref lInfo, 1, 22050, 0.4f);

            if (llSetUp != 0)
            {
                NativeMethods.vorbis_info_clear(ref lInfo);
                return;
            }

            NativeMethods.vorbis_analysis_init(ref lDSP, ref lInfo);
            NativeMethods.vorbis_block_init(ref lDSP, ref lBlock);

            // Starts the logical ogg stream with a fixed serial number.
            NativeMethods.ogg_stream_init(ref lStreamState, 1337);

            ogg_packet header = new ogg_packet();
            ogg_packet header_comm = new ogg_packet();
            ogg_packet header_code = new ogg_packet();

            NativeMethods.vorbis_comment_init(ref lComment);
            NativeMethods.vorbis_comment_add_tag(ref lComment, "ENCODER", "VoiceHandler");

            // Begin encode
            try
            {
                using (BinaryWriter lFile = new BinaryWriter(File.Open(asOutput, FileMode.Create)))
                {
                    // Produces the identification, comment and codebook header packets, which must
                    // precede every audio packet.
                    NativeMethods.vorbis_analysis_headerout(ref lDSP, ref lComment, ref header, ref header_comm, ref header_code);

                    NativeMethods.ogg_stream_packetin(ref lStreamState, ref header);
                    NativeMethods.ogg_stream_packetin(ref lStreamState, ref header_comm);
                    NativeMethods.ogg_stream_packetin(ref lStreamState, ref header_code);

                    while (true)
                    {
                        // ogg_stream_flush forces the queued headers out as pages even though they
                        // are small, so audio data begins on a fresh page as the Vorbis format
                        // requires.
                        int result = NativeMethods.ogg_stream_flush(ref lStreamState, ref lPage);
                        if (result == 0)
                        {
                            break;
                        }

                        WriteBytes(lFile, lPage.header, lPage.header_len);
                        WriteBytes(lFile, lPage.body, lPage.body_len);
                    }

                    int llResult = 0;
                    int llSize = 0;

                    while (llResult == 0)
                    {
                        try
                        {
                            bool lEOS = false;
                            // Once all PCM bytes are consumed, writing 0 samples tells libvorbis
                            // the input has ended, so it emits the remaining blocks and marks the
                            // last packet end-of-stream.
                            if (apStream.Position == apStream.Length)
                            {
                                NativeMethods.vorbis_analysis_wrote(ref lDSP, 0);
                                lEOS = true;
                            }
                            else
                            {
                                IntPtr buffer = NativeMethods.vorbis_analysis_buffer(ref lDSP, BUFSIZE);
                                // The buffer is an array of per-channel float arrays; with one
                                // channel only index 0 is filled.
                                float** lBufferPtr = (float**)buffer.ToPointer();

                                int i = 0;
                                // Fills at most 512 samples per pass and stops at the sample
                                // count; e.g. 22050 samples take 43 passes of 512 and one of 34.
                                while (i < BUFSIZE / 2 && llSize < llDataSize / 2)
                                {
                                    // Little-endian signed 16-bit sample scaled into [-1, 1):
                                    // bytes 00 80 give -32768 and -1.0, and bytes FF 7F give 32767
                                    // and about 0.99997.
                                    short lValue = (short)((apStream.ReadByte()) | (apStream.ReadByte() << 8));
                                    *(*(lBufferPtr) + i) = (lValue / 32768.0f);
                                    llSize++;
                                    i++;
                                }

                                // Reports how many samples were actually placed in the buffer.
                                NativeMethods.vorbis_analysis_wrote(ref lDSP, i);
                            }

                            // Each ready block is analysed into a packet and passed through
                            // bitrate management, and every packet it releases goes into the ogg
                            // stream.
                            while (NativeMethods.vorbis_analysis_blockout(ref lDSP, ref lBlock) == 1)
                            {
                                NativeMethods.vorbis_analysis(ref lBlock, ref lPacket);
                                NativeMethods.vorbis_bitrate_addblock(ref lBlock);

                                while (NativeMethods.vorbis_bitrate_flushpacket(ref lDSP, ref lPacket) == 1)
                                {
                                    NativeMethods.ogg_stream_packetin(ref lStreamState, ref lPacket);

                                    while (llResult == 0)
                                    {
                                        // pageout returns a page only once enough data is queued;
                                        // a page carrying the end-of-stream flag ends the outer
                                        // loop.
                                        int result = NativeMethods.ogg_stream_pageout(ref lStreamState, ref lPage);
                                        if (result == 0)
                                        {
                                            break;
                                        }
                                        WriteBytes(lFile, lPage.header, lPage.header_len);
                                        WriteBytes(lFile, lPage.body, lPage.body_len);

                                        if (NativeMethods.ogg_page_eos(ref lPage) == 1) llResult = 1;
                                    }
                                }
                            }

                            if (lEOS) llResult = 1; // Result1 is EOS
                        }
                        catch (Exception e)
                        {
                            // The error is shown and encoding stops; the file keeps whatever pages
                            // were already written.
                            MessageBox.Show("Error: " + e.Message + "\n\n" + e.Source, "Error");
                            llResult = 1; // Break out
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the file cannot be opened, or when writing fails outside the inner
                // loop.
                MessageBox.Show("Error: " + e.Message + "\n\n" + e.Source, "Error");
            }

            // The native states are released once the file is written or has failed.
            NativeMethods.ogg_stream_clear(ref lStreamState);
            // The block is cleared before the DSP state it was initialised from, and the info
            // last, since the DSP state was built from it.
            NativeMethods.vorbis_block_clear(ref lBlock);
            NativeMethods.vorbis_dsp_clear(ref lDSP);
            NativeMethods.vorbis_comment_clear(ref lComment);
            NativeMethods.vorbis_info_clear(ref lInfo);
        }
        #endregion

        // Event Handlers
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Only requests a stop while generation runs, and the next tick then closes the
            // window; once generation has finished, the window closes here at once.
            mbShouldStop = true;
            if(mbCancelAllowed)
                Close();
        }

        private void mBtnDone_Click(object sender, RoutedEventArgs e)
        {
            // Done is enabled by the tick that finishes or stops generation.
            Close();
        }
    }
}
