/*
 * Per-user preferences with a volume of 50 and font size index 2 by default; CreatedAt is stamped
 * at construction.
 */
using System;
namespace DalnoDex.Core.Models {
    public class UserSetting {
        public string UserId;
        public int Volume = 50;
        public int FontSizeIndex = 2;
        public DateTime CreatedAt;
        public DateTime UpdatedAt;
        public UserSetting() {
            CreatedAt = DateTime.Now;
        }
    }
}
