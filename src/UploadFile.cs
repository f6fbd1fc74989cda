/*
 * Models one file upload as a bindable item whose setters raise PropertyChanged, so a bound view
 * can show name, size, progress and status. UpFileInfo, FileName, FileFolder and a handler for
 * UploadedCompleteEvent must be in place before StartFileUpload. That method records the
 * dispatcher and opens a POST to the URL, with the file name and folder as query values. The
 * request-stream callback copies the file in 4096-byte chunks, queues progress updates on the
 * dispatcher, then asks for the response. The response callback sets the final state, closes the
 * file and raises UploadedCompleteEvent. The fs field is shared between the two callbacks.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Security.Cryptography;

//file drag and drop upload

namespace FileDragDrop
{
   public class UploadFile : INotifyPropertyChanged
   {
      /// <summary>
      /// Handlers receive true and the response body on success, or false and FileName on failure.
      /// </summary>
      public delegate void UploadComplete(bool complete, string filename);

      #region 속성
      // 파일 정보
      private FileInfo fileInfo;
      public FileInfo UpFileInfo 
      { 
         get { return fileInfo; }
         set
         {
            fileInfo = value;
            RaisePropertyChangedEvent("UpFileInfo");
         }
      }

      private string fileFolder;
      public string FileFolder
      {
         get { return fileFolder; }
         set 
         { 
            fileFolder = value;
            RaisePropertyChangedEvent("FileFolder");
         }
      }
      public bool bUploadComplete;

      // 파일이름
      private string fileName;
      public string FileName
      { 
         get
         {
            return fileName;
         }
         set
         {
            fileName = value;
            RaisePropertyChangedEvent("FileName");
         }
      }

      // 파일 크기
      private long fileLength;
      public long FileLength
      {
         get 
         {
            return fileLength;
         }
         set
         {
            fileLength = value;
            RaisePropertyChangedEvent("FileLength");
         }
      }

      // 업로드 진행량
      private long byteReadTotal;
      public long ByteReadTotal
      {
         get
         {
            return byteReadTotal;
         }
         set
         {
            byteReadTotal = value;
            RaisePropertyChangedEvent("ByteReadTotal");
         }
      }

      // 진행률
      private int uploadPercent;
      public int UploadPercent
      {
         get
         {
            return uploadPercent;
         }
         set
         {
            uploadPercent = value;
            RaisePropertyChangedEvent("UploadPercent");
         }
      }

      // 업로드 상태
      private string uploadingState;
      public string UploadingState
      {
         get
         {
            return uploadingState;
         }
         set
         {
            uploadingState = value;
            RaisePropertyChangedEvent("UploadingState");
         }
      }

      private string uploadedState;
      public string UploadedState
      {
         get
         {
            return uploadedState;
         }
         set
         {
            uploadedState = value;
            RaisePropertyChangedEvent("UploadedState");
         }
      }

      /// <summary>
      /// The four width properties only store a value and notify. Nothing in this class computes
      /// them.
      /// </summary>
      private double nameWidth;
      public double NameWidth
      {
         get
         {
            return nameWidth;
         }
         set
         {
            nameWidth = value;
            RaisePropertyChangedEvent("NameWidth");
         }
      }

      private double progressWidth;
      public double ProgressWidth
      {
         get
         {
            return progressWidth;
         }
         set
         {
            progressWidth = value;
            RaisePropertyChangedEvent("ProgressWidth");
         }
      }

      private double uploadingWidth;
      public double UploadingWidth
      {
         get
         {
            return uploadingWidth;
         }
         set
         {
            uploadingWidth = value;
            RaisePropertyChangedEvent("UploadingWidth");
         }
      }

      private double stateWidth;
      public double StateWidth
      {
         get
         {
            return stateWidth;
         }
         set
         {
            stateWidth = value;
            RaisePropertyChangedEvent("StateWidth");
         }
      }
      #endregion

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// It is invoked without a null check in ReadCallback, so a handler must be attached before
      /// uploading.
      /// </summary>
      public event UploadComplete UploadedCompleteEvent;
      private Dispatcher UploadDispatcher;
      private string uploadUrl;

      /// <summary>
      /// The event is raised on whichever thread runs the setter. WriteCallBack and ReadCallback
      /// set properties inside dispatcher calls so bindings see changes on the dispatcher thread.
      /// </summary>
      private void RaisePropertyChangedEvent(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      /// <summary>
      /// Thresholds use strict greater-than, and the 1.0f factor forces floating division. So 1024
      /// shows as "1024.0 bytes" and 1536 shows as "1.5 Kb".
      /// </summary>
      public string fileSizeString(long bytes)
      {
         string strSize = string.Empty;
         if (bytes > (1024 * 1024 * 1024))
            strSize = string.Format("{0:0.0} Gb", bytes / (1024 * 1024 * 1024 * 1.0f));
         else if (bytes > (1024 * 1024))
            strSize = string.Format("{0:0.0} Mb", bytes / (1024 * 1024 * 1.0f));
         else if (bytes > 1024)
            strSize = string.Format("{0:0.0} Kb", bytes / (1024 * 1.0f));
         else
            strSize = string.Format("{0:0.0} bytes", bytes);

         return strSize;

      }

      // 파일업로등 시작
      private long BytesUploaded;
      /// <summary>
      /// fs is opened in WriteCallBack and closed in ReadCallback, on both the success and the
      /// failure path.
      /// </summary>
      private Stream fs;

      public void StartFileUpload(Dispatcher dispatcher, string url)
      {
         UploadDispatcher = dispatcher;
         uploadUrl = url;
         // Resetting to zero makes WriteCallBack read the file from its start.
         BytesUploaded = 0;
         // FileName and FileFolder are URL-encoded so spaces and reserved characters survive as
         // query values. The url must not already carry a query, because "?" is appended to it.
         HttpWebRequest http = (HttpWebRequest)WebRequest.Create(new Uri(url + "?filename=" +
            System.Windows.Browser.HttpUtility.UrlEncode(FileName) + "&folder=" +
            System.Windows.Browser.HttpUtility.UrlEncode(FileFolder)));
         http.Method = "POST";

         // Nothing is sent yet. The body is written in WriteCallBack once the request stream is
         // available.
         http.BeginGetRequestStream(new AsyncCallback(WriteCallBack), http);
      }

      private void WriteCallBack(IAsyncResult asynchronousResult)
      {
         HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
         Stream postStream = webRequest.EndGetRequestStream(asynchronousResult);
         byte[] buffer = new byte[4096];
         int bytesRead = 0;

         fs = UpFileInfo.OpenRead();
         fs.Position = BytesUploaded;

         // Read returns 0 only at end of file, which ends the loop. The last chunk may be shorter
         // than the buffer.
         while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
         {
            postStream.Write(buffer, 0, bytesRead);
            postStream.Flush();
            BytesUploaded += bytesRead;

            //프로그레스바 업데이트
            System.Threading.Thread.Sleep(10);
            // Example: 8192 of 10000 bytes gives 0.8192 times 100, cast to int, which is 81.
            int percentComplete = (int)(((float)BytesUploaded / fs.Length) * 100);
            // percentComplete and status are locals, so each queued lambda shows the values of its
            // own iteration.
            string status = string.Format("{0} / {1}", fileSizeString(BytesUploaded), fileSizeString(fs.Length));
            // Updates stop below 99, so the 100 and the final state come only from ReadCallback
            // after the server answers.
            if (percentComplete < 99)
            {
               UploadDispatcher.BeginInvoke(() =>
               {
                  UploadingState = status;
                  UploadPercent = percentComplete;
                  UploadedState = "업로드 중";
               });
            }
         }
         // Closing the request stream ends the body before the response is requested.
         postStream.Close();
         webRequest.BeginGetResponse(new AsyncCallback(ReadCallback), webRequest);
      }

      private void ReadCallback(IAsyncResult asynchronousResult)
      {
         HttpWebRequest webRequest;
         try
         {
            webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
            // EndGetResponse throws when the request fails, which sends control to the catch
            // block.
            HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);

            // The response body is read and the final state is set on the dispatcher thread.
            // fs.Length is read there before fs is closed.
            this.UploadDispatcher.BeginInvoke(() =>
            {
               StreamReader sr = new StreamReader(response.GetResponseStream());
               string url = sr.ReadToEnd();

               UploadPercent = 100;
               UploadedState = "완료";
               UploadingState = string.Format("{0} / {1}", fileSizeString(fs.Length), fileSizeString(fs.Length));
               fs.Close();
               sr.Close();
               response.Close();

               // The server's response text, not the file name, is passed as the second argument
               // on success.
               UploadedCompleteEvent(true, url);
            });
         }
         catch (Exception ex)
         {
            // The file is closed on the callback thread before the message and the failure notice
            // are queued.
            fs.Close();
            // 메시지 박스와 완료 알림은 UI 스레드에서 한다
            this.UploadDispatcher.BeginInvoke(() =>
            {
               MessageBox.Show(ex.Message);
               UploadedCompleteEvent(false, FileName);
            });
         }
      }
   }
}
