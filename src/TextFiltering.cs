/*
 * Checks and masks text with regular expressions. The chat and nickname patterns come from
 * FilteringWords and get a (?i) prefix so they match case-insensitively.
 */
using System.Text.RegularExpressions;

public class TextFiltering
{
    public static string AbusoingFilter(string inputText)
    {
        FilteringWords filteringWordsInfo = MonoSingletonWithCreate<FilteringWords>.GetInstance;
        string words = string.Format("{0}{1}", "(?i)", filteringWordsInfo.chatFilter);
        // Each match becomes the same number of asterisks; for example, a 4-character match turns
        // into ****.
        return Regex.Replace(inputText, words, AbusoingReplace);
    }

    public static bool CheckingNickNameRegulation(string inputText)
    {
        // Anchored at both ends, so the check passes only when the whole text is 2 to 8
        // letters, digits or Hangul.
        return Regex.IsMatch(inputText, @"^[0-9a-zA-Z가-힣]{2,8}\z");
    }
    public static bool CheckAbusingWord(string inputText)
    {
        FilteringWords filteringWordsInfo = MonoSingletonWithCreate<FilteringWords>.GetInstance;
        string words = string.Format("{0}{1}", "(?i)", filteringWordsInfo.nickNameFilter);
        // True if the nickname pattern matches anywhere in the text, not only across the whole of
        // it.
        return Regex.IsMatch(inputText, words);
    }

    static string AbusoingReplace(Match match)
    {
        return new string('*', match.Length);
    }    
}
