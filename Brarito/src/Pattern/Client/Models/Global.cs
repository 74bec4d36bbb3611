/*
 * Holds the client's in-memory collections of anime, categories, carousel and combined layout
 * entries, avatars, borders and titles. The constructor gives each of the seven lists an empty
 * instance, so callers can add to or enumerate them without null checks unless a setter later
 * assigns null.
 */
using Brarito.Pattern.Client.Models.MainList;
using System.Collections.Generic;
namespace Brarito.Pattern.Client.Models
{
    public class Global
    {
        public List<LayoutCarousel> CarouselList { get; set; }
        public List<LayoutCombine> CombineList { get; set; }


        public List<Avatar> AvatarList { get; set; }
        public List<Border> BorderList { get; set; }
        public List<Title> TitleList { get; set; }

        public Global()
        {
            AnimeList = new List<Anime>();
            CategoryList = new List<Category>();
            CarouselList = new List<LayoutCarousel>();
            CombineList = new List<LayoutCombine>();
            AvatarList = new List<Avatar>();
            BorderList = new List<Border>();
            TitleList = new List<Title>();
        }

        public List<Anime> AnimeList { get; set; }
        public List<Category> CategoryList { get; set; }
    }
}
