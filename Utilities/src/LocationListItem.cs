/*
 * Holds one location entry as string fields, with equality keyed only on Location: ==, Equals and
 * GetHashCode all compare or hash that field alone, so items sharing a Location are equal whatever
 * their other fields hold.
 */
using System;

namespace Utilities
{
    public class LocationListItem
    {
        public String Location = "";
        public String Password = "";
        public String Id = "";
        public String Note1 = "";
        public String Note2 = "";
        public String Remarks = "";
                
        public LocationListItem()
        {

        }

        public override string ToString()
        {
            return this.Location;
        }

        #region Comparators
        public static bool operator ==(LocationListItem lh, LocationListItem rh)
        {
            // Two nulls are equal, and null never equals an item.
            if (ReferenceEquals(lh, null) || ReferenceEquals(rh, null))
                return ReferenceEquals(lh, rh);

            return lh.Location == rh.Location;
        }

        public static bool operator !=(LocationListItem lh, LocationListItem rh)
        {
            return !(lh == rh);
        }

        public override int GetHashCode()
        {
            return this.Location.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool result = true;
            
            // A null, or any object that is not a LocationListItem, throws here, and the catch
            // turns that into false.
            try
            {
                if(obj == null)
                    throw new Exception();
                
                LocationListItem rh = (LocationListItem)obj;
                result = this.Location == rh.Location;
            }
            catch (Exception)
            {
                result = false; 
            }

            return result;
        }
        #endregion
    }
}
