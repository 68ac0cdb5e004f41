/*
 * Builds a small fixed-size window that pairs one video with one audio track and merges them with
 * an external ffmpeg executable. The two Select buttons copy a chosen file into the Video or Audio
 * folder beside the program, clearing older files first. The Merge button parses the offset text
 * box into the shared offset field and then runs the merge. The merge takes the first video and
 * first audio file found, runs ffmpeg on the UI thread with the audio delayed by the offset, and
 * writes a timestamped file to the Output folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace tempSolution
{
    public class Form1 : Form
    {
        private Label label1;
        private TextBox txtOffset;
        private Button button1;
        private Label label2;
        private Label label3;
        private Button button2;
        private Button button3;
        private Label label4;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Audio delay in seconds passed to ffmpeg; the constructor shows it in txtOffset, and
        /// button1_Click overwrites it with each parsed value.
        /// </summary>
        double offset = 0.2;
        /// <summary>
        /// The executable is expected in a codex subfolder next to the program.
        /// </summary>
        string ffmpegPath = Path.Combine(Application.StartupPath, "codex/ffmpeg.exe");
        private IContainer components = null;
        public Form1()
        {
            InitializeComponent();
            txtOffset.Text = offset.ToString();
        }
        private void MergeVideoAndAudio()
        {
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); // Exe directory
            string videoDirectory = Path.Combine(exePath, "Video");
            string audioDirectory = Path.Combine(exePath, "Audio");
            string outputDirectory = Path.Combine(exePath, "Output");


            // The Video, Audio and Output folders must already exist, because GetFiles throws on a
            // missing directory and this call is outside the try block.
            string[] outputFilesToDelete = Directory.GetFiles(outputDirectory, "*.mp4");


            // Eliminar los archivos

            foreach (string file in outputFilesToDelete)
            {
                // Clearing old merges first leaves Output holding only the file this run produces.
                File.Delete(file);

            }

            string[] videoFiles = Directory.GetFiles(videoDirectory, "*.mp4");
            // The mp4 matches are listed before the mp3 matches, so audioFiles[0] is an mp4
            // whenever the folder has one.
            string[] audioFiles = Directory.GetFiles(audioDirectory, "*.mp4", SearchOption.TopDirectoryOnly)
                                                .Concat(Directory.GetFiles(audioDirectory, "*.mp3", SearchOption.TopDirectoryOnly))
                                                .ToArray();

            if (videoFiles.Length == 0)
            {
                Console.WriteLine("No video file found in the 'Video' folder.");
                MessageBox.Show("No video file found in the 'Video' folder.");
                return;
            }

            if (audioFiles.Length == 0)
            {
                Console.WriteLine("No audio file found in the 'Audio' folder.");
                MessageBox.Show("No audio file found in the 'Audio' folder.");
                return;
            }

            // Only one file of each kind is used; which one is first depends on the order the file
            // system returns.
            string videoPath = videoFiles[0]; // First video file in the folder
            string audioPath = audioFiles[0]; // First audio file in the folder
            // The 14-digit local-time stamp keeps merges made in different seconds from sharing a
            // name.
            string outputPath = Path.Combine(outputDirectory, $"Merged_{DateTime.Now.ToString("yyyyMMddHHmmss")}.mp4");

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = ffmpegPath;
            // -itsoffset applies to the input after it, so only the audio is delayed. The video
            // stream is copied without re-encoding and the audio is encoded to AAC. The -map
            // options keep the first video stream of input 0 and the first audio stream of input
            // 1. Invariant formatting keeps a dot as the decimal mark whatever the UI culture.
            startInfo.Arguments = $"-i \"{videoPath}\" -itsoffset \"{offset.ToString(CultureInfo.InvariantCulture)}\" -i \"{audioPath}\" -c:v copy -c:a aac -map 0:v:0 -map 1:a:0 -async 1 \"{outputPath}\"";
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;

            Form processingForm = new Form();
            processingForm.Text = "Processing...";
            processingForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            processingForm.StartPosition = FormStartPosition.CenterScreen;
            processingForm.Size = new System.Drawing.Size(200, 100);
            processingForm.ControlBox = false;

            Label label = new Label();
            label.Text = "Processing...";
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            label.Dock = DockStyle.Fill;

            processingForm.Controls.Add(label);

            processingForm.Show();
            // WaitForExit below blocks the UI thread, so Refresh forces the label to paint before
            // the thread stops handling messages.
            processingForm.Refresh();

            Process process = null;
            try
            {
                process = Process.Start(startInfo);
                process.WaitForExit();
                // A non-zero exit code is turned into an exception so the catch block shows the
                // same error box as a failed start.
                if (process.ExitCode != 0)
                    throw new Exception("ffmpeg exited with code " + process.ExitCode + ".");

                MessageBox.Show("Video and audio merged successfully!", "Merge Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);

                Process.Start("explorer.exe", outputDirectory); // Open the output folder
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred during the merging process: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // process stays null if Process.Start throws, hence the check before closing it.
                if (process != null)
                {
                    process.Close();
                    process.Dispose();
                }

                // Close the processing form
                processingForm.Close();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // TryParse uses the current culture, so in a comma-decimal locale "0,2" gives 0.2. On
            // failure the offset keeps its earlier value and no merge runs.
            if (double.TryParse(txtOffset.Text, out double offsetValue))
            {
                offset = offsetValue;
                MergeVideoAndAudio();
            }
            else
            {
                MessageBox.Show("Invalid offset value. Please enter a valid number.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletion runs before the dialog opens, so cancelling still leaves the earlier Mic_audio
        /// copies removed. Audio files without that text in their names are kept and can still be
        /// picked as audioFiles[0] by the merge.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // Specify the audio folder path
            string audioFolder = Path.Combine(Application.StartupPath, "Audio");

            // Delete any files in the Audio folder that contain "Mic_audio" in the name
            string[] filesToDelete = Directory.GetFiles(audioFolder, "*.mp4")
                                              .Concat(Directory.GetFiles(audioFolder, "*.mp3"))
                                              .Where(file => Path.GetFileName(file).Contains("Mic_audio"))
                                              .ToArray();

            // Only files containing "Mic_audio" are removed, which matches the prefix given to
            // copies made below.
            foreach (string file in filesToDelete)
            {
                File.Delete(file);
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Audio File (*.mp4)|*.mp4";
            openFileDialog.Title = "Select an Audio File";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Retrieve the selected audio file path
                string selectedFile = openFileDialog.FileName;

                // Specify the destination folder path (relative to the executable)
                string destinationFolder = Path.Combine(Application.StartupPath, "Audio");

                // Construct the destination file path, named Mic_audio so that the next selection replaces it
                string destinationFile = Path.Combine(destinationFolder, "Mic_audio_" + Path.GetFileName(selectedFile));

                // Copy the selected audio file to the destination folder
                File.Copy(selectedFile, destinationFile, true);

                MessageBox.Show("Audio file selected and saved successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Every mp4 in Video is deleted before the dialog opens. After a pick the folder holds
        /// only that file, and after a cancel it is empty, so the merge then reports that no video
        /// was found.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            // Specify the Video folder path
            string videoFolder = Path.Combine(Application.StartupPath, "Video");

            // Delete all files in the Video folder
            string[] filesToDelete = Directory.GetFiles(videoFolder, "*.mp4");
            foreach (string file in filesToDelete)
            {
                File.Delete(file);
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Video Files (*.mp4)|*.mp4";
            openFileDialog.Title = "Select a Video File";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Retrieve the selected video file path
                string selectedFile = openFileDialog.FileName;

                // Specify the destination folder path (relative to the executable)
                string destinationFolder = Path.Combine(Application.StartupPath, "Video");

                // Construct the destination file path
                string destinationFile = Path.Combine(destinationFolder, Path.GetFileName(selectedFile));

                // Copy the selected video file to the destination folder
                File.Copy(selectedFile, destinationFile, true);

                MessageBox.Show("Video file selected and saved successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Releases designer-created components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the labels, text box and buttons and wires the three Click handlers. Equal
        /// minimum and maximum sizes keep the window from being resized.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            label1 = new Label();
            txtOffset = new TextBox();
            button1 = new Button();
            label2 = new Label();
            label3 = new Label();
            button2 = new Button();
            button3 = new Button();
            label4 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(17, 108);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(109, 13);
            label1.TabIndex = 0;
            label1.Text = "Set audio offset delay";
            // 
            // txtOffset
            // 
            txtOffset.Location = new System.Drawing.Point(132, 105);
            txtOffset.Name = "txtOffset";
            txtOffset.Size = new System.Drawing.Size(103, 20);
            txtOffset.TabIndex = 1;
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(281, 52);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(143, 43);
            button1.TabIndex = 2;
            button1.Text = "Merge";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(17, 67);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(118, 13);
            label2.TabIndex = 3;
            label2.Text = "Select Audio File (.mp3)";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(17, 35);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(118, 13);
            label3.TabIndex = 4;
            label3.Text = "Select Video File (.mp4)";
            // 
            // button2
            // 
            button2.Location = new System.Drawing.Point(147, 62);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(88, 26);
            button2.TabIndex = 5;
            button2.Text = "Select";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // 
            // button3
            // 
            button3.Location = new System.Drawing.Point(147, 30);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(88, 26);
            button3.TabIndex = 6;
            button3.Text = "Select";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.ForeColor = System.Drawing.SystemColors.ControlDark;
            label4.Location = new System.Drawing.Point(278, 142);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(166, 13);
            label4.TabIndex = 7;
            label4.Text = " https://code.example/sample-author";
            // 
            // Form1
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(448, 158);
            Controls.Add(label4);
            Controls.Add(button3);
            Controls.Add(button2);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(button1);
            Controls.Add(txtOffset);
            Controls.Add(label1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximumSize = new System.Drawing.Size(464, 197);
            MinimumSize = new System.Drawing.Size(464, 197);
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Merging Audio/Video tool";
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
