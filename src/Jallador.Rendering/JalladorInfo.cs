namespace Jallador.Rendering
{
    using System;

    public static class JalladorInfo
    {
        static bool s_copyrightNoticePrinted;

        public static void PrintCopyrightNotice(string productName)
        {
            // The static flag is shared by all callers, so the banner shows whichever product name
            // is passed first.
            if (s_copyrightNoticePrinted)
                return;
            Console.WriteLine(CopyrightNotice(productName));
            s_copyrightNoticePrinted = true;
        }

        public static string CopyrightNotice(string productName)
        {
            // A null or empty name is replaced by a fixed default product name.
            if (productName == null || productName == "")
                productName = "PelviBex Jallador";
            // The trailing empty element makes the text end in a line break, so WriteLine leaves a
            // blank line after the banner.
            return String.Join(Environment.NewLine,
                "====================================================================",
                " " + productName + ", Revision 2633, Copyright 2008 PelviBex.",
                " ------------------------------------------------------------------",
                " PelviBex",
                " Example Visualization Research Ltd.",
                " 1 Example Street, 0000 Example City",
                " http://www.pelvibex.example",
                " ------------------------------------------------------------------",
                " Contact: Jane Doe (jane.doe@pelvibex.example)",
                " ------------------------------------------------------------------",
                " COPYRIGHT (C) 2006, 2007, 2008",
                " based on PelviBex Jallador Framework (C) PelviBex 2005, 2006, 2007, 2008",
                " based on PelviBex Avelib (C) PelviBex 2002, 2003, 2004, 2005, 2006",
                "====================================================================",
                "");
        }
    }
}
