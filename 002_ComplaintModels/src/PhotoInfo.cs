/*
 * Models one photo of a complaint case as a bindable object. Most setters store the new value and
 * then raise PropertyChanged with the property's name, so a bound WPF view refreshes after each
 * assignment. ID, AlbumID, the pixel sizes, CreateTime and IsDamageImage change without raising
 * any notification. RecognizeSuccess and IsDamageImage carry NotMapped, so mappers that honour
 * that attribute leave them out of storage.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Complaint.Models
{
    public class PhotoInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The private setter means nothing outside the class can assign ID, and nothing shown here
        /// does, so a new instance holds 0.
        /// </summary>
        public int ID { get; private set; }
        /// <summary>
        /// 照片文件的二进制数据
        /// </summary>
        private byte[] binaryData;
        /// <summary>
        /// 文件路径
        /// </summary>
        private string filePath;
        /// <summary>
        /// 标记该照片是否作为当事人界面截图
        /// </summary>
        private bool isScreenHost;
        /// <summary>
        /// 文件名
        /// </summary>
        private string fileName;
        /// <summary>
        /// 存储该图片的行车记录仪识别结果
        /// </summary>
        private string recognizeContent;
        /// <summary>
        /// 图片的行车记录仪识别是否完成
        /// </summary>
        private bool recognizeSuccess = true;
        /// <summary>
        /// 识别出损毁类型
        /// </summary>
        private bool isDamageImage;

        public PhotoInfo()
        {

        }


        public int AlbumID { get; set; }



        public byte[] BinaryData
        {
            get { return binaryData; }
            set
            {
                // There is no equality check, so assigning the same array still raises BinaryData;
                // the array reference is stored, not copied.
                binaryData = value;
                RaisePropertyChanged("BinaryData");
            }
        }


        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                RaisePropertyChanged("FilePath");
            }
        }

        public bool IsScreenHost
        {
            get { return isScreenHost; }
            set
            {
                isScreenHost = value;
                RaisePropertyChanged("IsScreenHost");
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        public string RecognizeContent
        {
            get { return recognizeContent; }
            set
            {
                recognizeContent = value;
                RaisePropertyChanged("RecognizeContent");
            }
        }

        public int PixelWidth { get; set; }


        public int PixelHeigh { get; set; }

        /// <summary>
        /// 该图片的行车记录仪识别是否完成
        /// </summary>
        [NotMapped]
        public bool RecognizeSuccess
        {
            get { return recognizeSuccess; }
            set
            {
                recognizeSuccess = value;
                RaisePropertyChanged("RecognizeSuccess");
            }
        }

        [NotMapped]
        public bool IsDamageImage
        {
            get { return isDamageImage; }
            // Unlike the other backed properties, this setter raises no PropertyChanged, so
            // bindings are not told about changes.
            set { isDamageImage = value; }
        }

        /// <summary>
        /// Takes the local time once, when the instance is built, and the private setter keeps it
        /// fixed after that.
        /// </summary>
        public DateTime CreateTime { get; private set; } = DateTime.Now;
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call reads the handler once, so with no subscribers nothing is
            // raised and no null error occurs.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
