/*
 * Sorts unacquired heroes by materialPercent descending, so heroes closest to their material goal
 * come first; equal percentages fall back to heroId ascending.
 */
using System.Collections.Generic;

using TELRIVIO;

public class UnacquiredHeroCompare : IComparer<CommonHeroInfo> {
    public int Compare(CommonHeroInfo lhs, CommonHeroInfo rhs) {
        if (lhs.materialPercent < rhs.materialPercent)
            return 1;
        else if (lhs.materialPercent == rhs.materialPercent) {
            if (lhs.heroId < rhs.heroId)
                return -1;
            else if (lhs.heroId > rhs.heroId)
                return 1;
            else
                return 0;
        }
        else
            return -1;
    }
}
