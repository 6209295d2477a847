/*
 * Sorts acquired heroes for display: higher level first, then higher evolution, then higher
 * promote, and finally lower heroId, so distinct heroes always get a fixed order.
 */
using System.Collections.Generic;

using TELRIVIO;

public class AcquiredHeroCompare : IComparer<CommonHeroInfo> {
    public int Compare(CommonHeroInfo lhs, CommonHeroInfo rhs) {
        // Returning -1 when lhs is larger puts larger values earlier; e.g. level 10 against level
        // 7 gives -1, so the level-10 hero sorts first.
        if (lhs.level > rhs.level)
            return -1;
        else if (lhs.level == rhs.level) {
            if (lhs.evolution > rhs.evolution)
                return -1;
            else if (lhs.evolution == rhs.evolution) {
                if (lhs.promote > rhs.promote)
                    return -1;
                else if (lhs.promote == rhs.promote) {
                    // Equal heroIds return 0, so a hero compared with itself is
                    // reported as equal.
                    if (lhs.heroId < rhs.heroId)
                        return -1;
                    else if (lhs.heroId == rhs.heroId)
                        return 0;
                    else
                        return 1;
                }
                else
                    return 1;
            }
            else
                return 1;
        }
        else
            return 1;
    }
}
