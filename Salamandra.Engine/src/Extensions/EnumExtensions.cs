/*
 * Enum helpers that give theme resource names, tell whether a scheduled track type needs a path or
 * extra data, and look up an enum value's Description attribute through reflection.
 */
using Salamandra.Engine.Domain.Enums;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Salamandra.Engine.Extensions
{
    public static class EnumExtensions
    {
        public static string GetResourceName(this ThemeType value)
        {
            switch (value)
            {
                case ThemeType.Light:
                    return "DefaultLight";
                case ThemeType.Dark:
                    return "DefaultDark";
                default:
                    throw new NotImplementedException();
            }
        }

        public static bool RequiresPath(this TrackScheduleType value)
        {
            // True for six types: DateFile, File, Playlist and the sequential, rotation and
            // random-file tracks; every other type needs no path.
            return value == TrackScheduleType.DateFile
                || value == TrackScheduleType.File
                || value == TrackScheduleType.Playlist
                || value == TrackScheduleType.SequentialTrack
                || value == TrackScheduleType.RotationTrack
                || value == TrackScheduleType.RandomFileTrack;
        }

        public static bool RequiresData(this TrackScheduleType value)
        {
            // Only LineInTrack needs extra data.
            return value == TrackScheduleType.LineInTrack;
        }

        public static string? GetDescription(this Enum value)
        {
            var enumType = value.GetType();
            // GetName returns null for a value with no named member, such as a cast integer or a
            // combination of flags, and the method then returns null.
            var name = Enum.GetName(enumType, value);
            if (name != null)
            {
                var field = enumType.GetField(name);
                if (field != null)
                {
                    if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attr)
                    {
                        return attr.Description;
                    }
                    // A named value without a DescriptionAttribute falls back to its member name.
                    return value.ToString();
                }
            }

            return null;
        }
    }
}
