/*
 * Describes a season entry with name, sort queue, icon and selection flag; none of its setters
 * raise change notifications.
 */
namespace Brarito.Pattern.Client.Models
{
    public class Season
    {
        public string Name { get; set; }
        public int Queue { get; set; }
        public string Icon { get; set; }
        public bool IsSelected { get; set; }
        public Season() { }

        public Season(string name, int queue, string icon, bool isSelected)
        {
            Name = name;
            Queue = queue;
            Icon = icon;
            IsSelected = isSelected;
        }
    }
}
