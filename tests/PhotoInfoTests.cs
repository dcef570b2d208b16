/*
 * Sets seven PhotoInfo properties in turn and checks both the stored values and the exact order of
 * PropertyChanged names. IsDamageImage is set last and is missing from the expected names, so its
 * setter must store the value without notifying.
 */
using System.Collections.Generic;
using Complaint.Models;
using Xunit;

namespace Tests
{
    public class PhotoInfoTests
    {
        [Fact]
        public void NotifyingSettersStoreTheValueAndRaiseTheirName()
        {
            var photo = new PhotoInfo();
            var raised = new List<string>();
            photo.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            var data = new byte[] { 1, 2 };

            photo.BinaryData = data;
            photo.FilePath = "a/b.jpg";
            photo.IsScreenHost = true;
            photo.FileName = "b.jpg";
            photo.RecognizeContent = "plate";
            photo.RecognizeSuccess = false;
            photo.IsDamageImage = true;

            // The whole list is compared in order, so an extra, missing or reordered notification
            // fails the test.
            Assert.Equal(new[] { "BinaryData", "FilePath", "IsScreenHost", "FileName", "RecognizeContent", "RecognizeSuccess" }, raised);
            // Same checks reference identity, so the setter must keep the given array itself.
            Assert.Same(data, photo.BinaryData);
            Assert.Equal("a/b.jpg", photo.FilePath);
            Assert.True(photo.IsScreenHost);
            Assert.Equal("b.jpg", photo.FileName);
            Assert.Equal("plate", photo.RecognizeContent);
            Assert.False(photo.RecognizeSuccess);
            Assert.True(photo.IsDamageImage);
        }
    }
}
