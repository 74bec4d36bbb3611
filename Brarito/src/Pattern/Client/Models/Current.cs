/*
 * Records a version and update time as a single SQLite row.
 */
using System;
using SQLite;

namespace Brarito.Pattern.Client.Models
{
    public class Current
    {
        public Current() { }
        public Current(int version, string updateTime)
        {
            // The key is fixed at 1, so any instance built here targets the same row.
            Id = 1;
            Version = version;
            UpdateTime = updateTime;
        }
        [PrimaryKey]
        public int Id { get; set; }
        public int Version { get; set; }
        public string UpdateTime { get; set; }
    }
}
