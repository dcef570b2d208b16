/*
 * Shows which PhotoInfo setters notify: a console listener prints each raised property name while
 * four properties are set.
 */
using System;
using Complaint.Models;

namespace PhotoInfoExample
{
    class Program
    {
        static void Main()
        {
            var photo = new PhotoInfo();
            photo.PropertyChanged += (s, e) => Console.WriteLine("PropertyChanged: " + e.PropertyName);

            photo.FilePath = "photos/case-1.jpg";
            photo.FileName = "case-1.jpg";
            photo.RecognizeContent = "ABC-123";
            photo.IsDamageImage = true; // raises nothing
        }
    }
}
