using System;

namespace Tetra.FeatureRepository
{
    /// <summary>
    /// Network settings struct
    /// </summary>
    public struct NetworkSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether use proxy
        /// </summary>
        public bool IsUseProxy { get; set; }

        /// <summary>
        /// Gets or sets a value of proxy address
        /// </summary>
        public string ProxyAdress { get; set; }

        /// <summary>
        /// Gets or sets a value of proxy port
        /// </summary>
        public string ProxyPort { get; set; }

        /// <summary>
        /// Gets or sets a value of proxy username
        /// </summary>
        public string ProxyUserName { get; set; }

        /// <summary>
        /// Gets or sets a value of proxy password
        /// </summary>
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Gets or sets a value of proxy type
        /// </summary>
        public ProxyType ProxyType { get; set; }

        /// <summary>
        /// Gets or sets the url of license server address
        /// </summary>
        public string LicenseServerAddr { get; set; }

        /// <summary>
        /// Equal operation
        /// </summary>
        /// <param name="a">left target</param>
        /// <param name="b">right target</param>
        /// <returns>Equal or not</returns>
        public static bool operator ==(NetworkSettings a, NetworkSettings b)
        {
            // Both operators go through Equals, so they follow the same ignore-case rules.
            return a.Equals(b);
        }

        /// <summary>
        /// Not equal operation
        /// </summary>
        /// <param name="a">left target</param>
        /// <param name="b">right target</param>
        /// <returns>Not equal or not</returns>
        public static bool operator !=(NetworkSettings a, NetworkSettings b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Override equal fuction
        /// </summary>
        /// <param name="obj">Compared object</param>
        /// <returns>Equal or not</returns>
        public override bool Equals(object obj)
        {
            // A null object is never equal. A boxed NetworkSettings is compared field by field.
            // Any other type falls to ValueType.Equals, which returns false for a different type.
            if (obj == null)
            {
                return false;
            }

            if (obj is NetworkSettings)
            {
                NetworkSettings tempObj = (NetworkSettings)obj;
                // Every string field, the password included, is compared ordinally and ignoring
                // case, and a null string matches only another null. So settings that differ only
                // in letter case are equal, and the same holds for == and !=.
                if (this.IsUseProxy != tempObj.IsUseProxy ||
                    !string.Equals(this.ProxyAdress, tempObj.ProxyAdress, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(this.ProxyPassword, tempObj.ProxyPassword, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(this.ProxyPort, tempObj.ProxyPort, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(this.ProxyUserName, tempObj.ProxyUserName, StringComparison.OrdinalIgnoreCase) ||
                    !this.ProxyType.Equals(tempObj.ProxyType) ||
                    !string.Equals(this.LicenseServerAddr, tempObj.LicenseServerAddr, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                return true;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Override hash code function
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
