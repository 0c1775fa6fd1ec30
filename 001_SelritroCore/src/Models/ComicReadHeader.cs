/*
 * Extends the read-state base with what is shown for a reading-list comic: one-shot and reviewed
 * flags, series data, image, and a toast flag. It is filled either by hand or from a
 * ReadingListComic.
 */
using System;
using Xamarin.Forms;

namespace Selritro.Core.Models
{
    public class ComicReadHeader : ComicReadBase
    {
        public bool IsOneShot { get; set; }

        public bool IsReviewed { get; set; }

        public bool ShowToast { get; set; }

        public string SerieTitle { get; set; }

        public int SerieId { get; set; }

        public string Image { get; set; }

        public ComicReadHeader()
        {
        }

        /// <summary>
        /// SerieId is taken from the comic's IdEdition, and the comic's Title becomes SerieTitle.
        /// IsOneShot is true for a null or empty issue number. Readed always starts false, whatever
        /// the comic's state.
        /// </summary>
        public ComicReadHeader(ReadingListComic comic, bool showToast)
        {
            ComicId = comic.IdComic;
            SerieId = comic.IdEdition;
            Image = comic.Image;
            SerieTitle = comic.Title;
            IsOneShot = String.IsNullOrEmpty(comic.IssueNumber);
            IsReviewed = comic.IsReviewed;
            Readed = false;
            ShowToast = showToast;
            // Rate is copied only when it is above zero. Zero or less leaves Rate null.
            if (comic.Rate > 0)
            {
                Rate = comic.Rate;
            }
        }
    }
}
