/*
 * Builds a slideshow video from JPG images with ffmpeg. Image paths are dropped into listBox1 and
 * an optional MP3 or WAV soundtrack into listBox2. createVideo_Click checks the inputs and chains
 * ffmpeg calls into one cmd.exe command line: each image is resized to 720x480 as a numbered frame
 * in a temporary desktop folder, then the frames are joined into a video, and the soundtrack is
 * muxed in if one is set. The process runs hidden while a timer cycles the progress bar.
 * myProcess_Exited stops that timer, reports the result and deletes the frames, reading the
 * desktopPath, audioPath and timer fields that createVideo_Click set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace FromImageToVideo {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window {

    /// <summary>
    /// Shared by both drop handlers; each reads only the drop it has just stored.
    /// </summary>
    string[] droppedFilenames;
    Process process;
    System.Windows.Forms.Timer timer;
    /// <summary>
    /// ffmpegCommand starts as null, which string += treats as empty. It builds up during
    /// createVideo_Click and is reset to "" at the end of it.
    /// </summary>
    string desktopPath, ffmpegCommand;
    /// <summary>
    /// An empty string means no soundtrack; any other value switches createVideo_Click to the
    /// three-step audio chain.
    /// </summary>
    string audioPath = "";

    public MainWindow() {
      InitializeComponent();
    }

    private void listBox1_Drop(object sender, System.Windows.DragEventArgs e) {
      this.droppedFilenames = e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop, true) as string[];
      // Data that is not files, such as text, gives null and adds nothing.
      if (this.droppedFilenames == null) return;
      foreach (string filepath in this.droppedFilenames) {
        this.listBox1.Items.Add(filepath);
      }
    }

    private void buttonDeleteAll_Click(object sender, RoutedEventArgs e) {
      listBox1.Items.Clear();
    }

    private void buttonDeleteSelected_Click(object sender, RoutedEventArgs e) {
      try {
        // SelectedIndex is -1 when nothing is selected, so RemoveAt throws and the empty catch
        // makes the button do nothing.
        int index = listBox1.SelectedIndex;
        listBox1.Items.RemoveAt(index);
      }
      catch { }
    }

    private void timer1_Tick(object sender, EventArgs e) {
      // Wraps at 10, so the bar counts 1 to 10 over ten one-second ticks and then starts again.
      if (progressBar.Value == 10) progressBar.Value = 0;
      progressBar.Value += 1;
    }


    private void createVideo_Click(object sender, RoutedEventArgs e) {

      desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      try {
        // This also removes the video from the previous run, which is why the success message asks
        // the user to empty the folder.
        DirectoryInfo deleteDI = new DirectoryInfo(desktopPath + "\\FromImageToVideo\\");
        deleteDI.Delete(true);
      }
      catch { }
      try {
        // Frames left by an earlier run that did not finish here would be kept in the video, and
        // ffmpeg would wait in its hidden window to be allowed to overwrite them.
        DirectoryInfo deleteTempDI = new DirectoryInfo(desktopPath + "\\FromImageToVideo_temp\\");
        deleteTempDI.Delete(true);
      }
      catch { }


      int itemCount = listBox1.Items.Count;

      if (audioPath.Length < 1) audioPath = "";

      if (itemCount == 0) {
        System.Windows.Forms.MessageBox.Show("I can't make a video without any images..");  //Error message
        return;
      }

      if (itemCount > 900) {
        System.Windows.Forms.MessageBox.Show("Please don't use than 900 images..");  //Error message
        return;
      }


      // The timer starts before the extension check, so that check must stop it before returning.
      timer = new System.Windows.Forms.Timer();
      timer.Tick += new EventHandler(timer1_Tick);
      timer.Interval = 1000; // in miliseconds

      timer.Start();
      progressBar.Value = 0;

      string fileExt = "";
      foreach (string file in listBox1.Items) {
        fileExt = System.IO.Path.GetExtension(file).TrimStart('.');
        // The comparison is case-sensitive and only lists these spellings, so for example
        // "photo.jPg" is rejected.
        if (fileExt != "jpg" && fileExt != "JPG" && fileExt != "jpeg" && fileExt != "JPEG" && fileExt != "Jpeg" && fileExt != "Jpg") {
          timer.Stop();
          System.Windows.MessageBox.Show(file + " is not a JPG file.  Please fix and press 'Create Video'");
          return;
        }
      }

      Directory.CreateDirectory(desktopPath + "\\FromImageToVideo_temp");

      // The image2 pattern starts reading at img-000, so this bundled frame comes first and the
      // dropped images follow from img-001.
      string source = System.Windows.Forms.Application.StartupPath + "\\img-000.jpg";
      string destination = desktopPath + "\\FromImageToVideo_temp\\img-000.jpg";
      System.IO.File.Copy(source, destination, true); // 3rd is 'overwrite'


      // count and index always hold the same value. index picks the zero padding, for example the
      // 7th image becomes img-007.jpg, the 42nd img-042.jpg and the 123rd img-123.jpg.
      int count = 1;
      int index = 1;
      foreach (string file in listBox1.Items) {

        // Every frame is written with a lowercase .jpg extension, whatever the dropped file used,
        // so all frames match img-%03d.jpg.
        fileExt = ".jpg";

        if (index == 1) {
          // Only the first step carries "/c", which makes cmd run the whole line and then exit.
          // Later steps are joined with "&&", so each runs only if the one before succeeded.
          ffmpegCommand += "/c ffmpeg -i \"" + file + "\" -s 720x480 -sws_flags lanczos \"" + desktopPath + "\"\\FromImageToVideo_temp\\img-001.jpg";
          count++;
          index++;
        }
        else if (index <= 9) {
          // Counts 2 to 9 become img-002 to img-009. Together with the "0" prefix for 10 to 99 and
          // none from 100 on, every name has three digits to match img-%03d.
          ffmpegCommand += "&& ffmpeg -i \"" + file + "\" -s 720x480 -sws_flags lanczos \"" + desktopPath + "\"\\FromImageToVideo_temp\\img-00" + count + fileExt;
          count++;
          index++;
        }
        else if (index <= 99) {
          ffmpegCommand += "&& ffmpeg -i \"" + file + "\" -s 720x480 -sws_flags lanczos \"" + desktopPath + "\"\\FromImageToVideo_temp\\img-0" + count + fileExt;
          count++;
          index++;
        }
        else {
          ffmpegCommand += "&& ffmpeg -i \"" + file + "\" -s 720x480 -sws_flags lanczos \"" + desktopPath + "\"\\FromImageToVideo_temp\\img-" + count + fileExt;
          count++;
          index++;
        }
      }


      // final go:
      Directory.CreateDirectory(desktopPath + "\\FromImageToVideo");



      double numSec;
      try {
        // The text is parsed with the current culture. Values at or above 60, zero or less, or
        // unparsable text all fall back to 5 seconds.
        numSec = Convert.ToDouble(numSeconds.Text);
        if (numSec >= 60 || numSec <= 0) numSec = 5;
      }
      catch {
        numSec = 5;
      }

      if (audioPath == "") {
        // An input rate of 1/numSec shows each frame for numSec seconds, and the output -r 25
        // repeats frames to fill 25 fps. For example, "4" gives "0.25" with an invariant-culture
        // decimal point. -y overwrites any existing video.mpg.
        ffmpegCommand += "&& ffmpeg -f image2 -r " + (1 / numSec).ToString(System.Globalization.CultureInfo.InvariantCulture) + " -i \"" + desktopPath + "\"\\FromImageToVideo_temp\\img-%03d.jpg -y -r 25 \"" + desktopPath + "\"\\FromImageToVideo\\video.mpg";

        process = new Process();
        var info = new ProcessStartInfo();
        info.WindowStyle = ProcessWindowStyle.Hidden;
        // Without EnableRaisingEvents the Exited handler would not be raised.
        process.EnableRaisingEvents = true;
        process.Exited += new EventHandler(myProcess_Exited);
        info.FileName = "cmd.exe";
        info.Arguments = ffmpegCommand;
        process.StartInfo = info;
        process.Start();
      }
      else {
        // With a soundtrack, the MPEG is first re-encoded to AVI with the mpeg4 codec. The audio
        // and that AVI are then stream-copied into video_with_sound.avi.
        ffmpegCommand += "&& ffmpeg -f image2 -r " + (1 / numSec).ToString(System.Globalization.CultureInfo.InvariantCulture) + " -i \"" + desktopPath + "\"\\FromImageToVideo_temp\\img-%03d.jpg -y -r 25 \"" + desktopPath + "\"\\FromImageToVideo\\video.mpg";
        ffmpegCommand += "&& ffmpeg -i \"" + desktopPath + "\"\\FromImageToVideo\\video.mpg -vcodec mpeg4 -acodec ac3 -ar 48000 -ab 192k \"" + desktopPath + "\"\\FromImageToVideo\\video_without_sound.avi ";
        ffmpegCommand += "&&  ffmpeg  -i \"" + audioPath + "\" -i \"" + desktopPath + "\\FromImageToVideo\\video_without_sound.avi\" -acodec copy -vcodec copy \"" + desktopPath + "\\FromImageToVideo\\video_with_sound.avi\"";

        process = new Process();
        var info = new ProcessStartInfo();
        info.WindowStyle = ProcessWindowStyle.Hidden;
        process.EnableRaisingEvents = true;
        process.Exited += new EventHandler(myProcess_Exited);
        info.FileName = "cmd.exe";
        info.Arguments = ffmpegCommand;
        process.StartInfo = info;
        process.Start();
      }

      // Resetting the command makes the next click build a new chain instead of appending to this
      // one.
      ffmpegCommand = "";
    }



    private void myProcess_Exited(object sender, System.EventArgs e) {
      timer.Stop();
      var s = "Congratulations!  your video file is on your desktop, inside the folder 'FromImageToVideo'";
      s += "\n\n  Notice: Please empty the folder 'FromImageToVideo' because this folder will be deleted the next time you use this application. ";
      // cmd.exe returns the exit code of the step that stopped the && chain.
      int exitCode = ((Process)sender).ExitCode;
      // A nonzero code replaces the whole success text, including the notice.
      if (exitCode != 0) s = "The video could not be created: ffmpeg stopped with exit code " + exitCode + ".";
      System.Windows.MessageBox.Show(s);

      try {
        DirectoryInfo deleteDI = new DirectoryInfo(desktopPath + "\\FromImageToVideo_temp\\");
        deleteDI.Delete(true);
        // In the audio case only the intermediate MPEG is removed, and video_without_sound.avi
        // stays in the output folder.
        if (audioPath != "") System.IO.File.Delete(desktopPath + "\\FromImageToVideo\\video.mpg");
      }
      catch { }
    }

    private void buttonRemoveSound_Click(object sender, RoutedEventArgs e) {
      listBox2.Items.Clear();
      // Clearing audioPath is what makes the next run skip the audio steps; clearing the list
      // alone would not.
      audioPath = "";
    }




    private void MenuItem_Click_1(object sender, RoutedEventArgs e) {
      var s = "How to create a video from some images:\n\n";
      s += "1.  Drag the images (JPG only) to the upper white rectangle. \n\n";
      s += "2. Define how many seconds should every image appear (default: 5 seconds). \n\n";
      s += "3. If you need to attach a sound to the video, do it by dragging it to the lower white rectangle.  \n\n";
      s += "4. Press 'Create Video'";
      System.Windows.MessageBox.Show(s);

    }
    private void MenuItem_Click_2(object sender, RoutedEventArgs e) {
      System.Windows.MessageBox.Show("E-mail: contact@mail.example");
    }


    /// <summary>
    /// All dropped files are listed, but only the first becomes the soundtrack.
    /// </summary>
    private void listBox2_Drop(object sender, System.Windows.DragEventArgs e) {
      listBox2.Items.Clear();

      this.droppedFilenames = e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop, true) as string[];
      // Data that is not files leaves the cleared list, and so no soundtrack.
      if (this.droppedFilenames == null) { audioPath = ""; return; }
      foreach (string filepath in this.droppedFilenames) {
        listBox2.Items.Add(filepath);
      }

      audioPath = listBox2.Items[0].ToString();

      // Only the last three characters are compared, and only with these case spellings. A
      // rejected entry is blanked in the list and audioPath is cleared.
      if (audioPath.Substring(audioPath.Length - 3) != "wav" && audioPath.Substring(audioPath.Length - 3) != "WAV" && audioPath.Substring(audioPath.Length - 3) != "mp3" && audioPath.Substring(audioPath.Length - 3) != "MP3") {
        System.Windows.MessageBox.Show("Please insert only MP3 or WAV files!");
        audioPath = "";
        listBox2.Items[0] = "";
      }



    }
  }
}
