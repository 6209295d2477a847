using System.Collections.Generic;

using TELRIVIO;

/// <summary>
/// Orders available heroes by heroId ascending; equal ids return 0.
/// </summary>
public class AvailableHeroCompare : IComparer<CommonHeroInfo> {
    public int Compare(CommonHeroInfo lhs, CommonHeroInfo rhs) {
        if (lhs.heroId < rhs.heroId)
            return -1;
        else if (lhs.heroId > rhs.heroId)
            return 1;
        else
            return 0;
    }
}
