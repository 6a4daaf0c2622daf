/*
 * Extension methods set a TextMesh's text and shrink its character size until the word-wrapped
 * text fits a width and height. SetText first switches to Localization's font and material;
 * SetTextNoFontChange keeps the current ones. Both sizing overloads then call FitToSize, which
 * starts at maxSize and drops 0.2 per pass, rewrapping every time.
 */
using UnityEngine;

public static class TextExtensions
{
    public static bool needLog = false;
    public static void SetText(this TextMesh label, string text)
    {
        // Font and renderer material are replaced together, and only when the label's font differs
        // from Localization's.
        if (label.font != Localization.GetFont())
        {
            label.font = Localization.GetFont();
            label.GetComponent<MeshRenderer>().material = Localization.GetMaterial();
        }
        label.text = text;
    }


    public static void SetText(this TextMesh label, string text, float maxSize, int width, int height = int.MaxValue)
    {
        label.SetText(text);

        label.FitToSize(maxSize, width, height);

    }


    public static void SetTextNoFontChange(this TextMesh label, string text, float maxSize, int width, int height)
    {
        label.text = text;

        label.FitToSize(maxSize, width, height);
    }



    public static void FitToSize(this TextMesh label, float maxSize, int width, int height)
    {
        // The trimmed original is kept because label.text is overwritten while each candidate
        // layout is measured.
        var orig = label.text.Trim();
        label.characterSize = maxSize;

        // Each pass rebuilds the layout at the current size, and a pass that ends without
        // shrinking stops the loop. For example, maxSize 1.0 with two failing passes leaves
        // characterSize at 0.6.
        while (true)
        {
            TextSize ts = new TextSize(label);
            char[] delimiters = new char[] { ' ', '\t' };
            string[] parts = orig.Split(delimiters);
            label.text = string.Empty;
            var testString = string.Empty;

            bool bTrySmaller = true;

            int loopLength = parts.Length;

            for (int j = 0; j < loopLength; j++)
            {
                testString = string.Empty + label.text.Trim();
                label.text += parts[j] + (loopLength > j - 1 ? " " : string.Empty);

                if (ts.width > width)
                {
                    // If earlier words exist, the overflowing word moves to a new line. A lone
                    // word wider than the box can only be fixed by shrinking.
                    if (testString != string.Empty)
                    {
                        label.text = testString + "\n" + parts[j] + " ";
                    }
                    else
                    {
                        label.characterSize -= 0.2f;
                        j = parts.Length;  // exit for loop

                        bTrySmaller = false;
                    }

                    if (bTrySmaller && ts.height > height)
                    {
                        label.characterSize -= 0.2f;
                        j = parts.Length;  // exit for loop

                        bTrySmaller = false;
                    }
                }

                // Height is checked after every word, so new lines that overflow force a smaller
                // size and a full restart.
                if (bTrySmaller && ts.height > height)
                {
                    label.characterSize -= 0.2f;
                    j = parts.Length;  // exit for loop

                    bTrySmaller = false;
                }
            }

            if (bTrySmaller)
                break;
        }
    }

}
