/*
 * Writes explanations for comparing or adding two fractions. Both fractions are moved onto a
 * common denominator l, computed as d1 / gcd × d2, and then their new numerators are compared or
 * added. For example, 2/3 and 3/4 give l = 12 with numerators 8 and 9; on a tie, the second
 * fraction is named.
 */
namespace DralaRia.MiniGames.Questions.Makers;

internal static class Fractions
{
    public static Question Bigger(Question question, int n1, int d1, int n2, int d2)
    {
        int l = d1 / Ask.Gcd(d1, d2) * d2;
        int a = n1 * (l / d1);
        int b = n2 * (l / d2);
        bool first = a > b;
        return question.Because("q.why.pizza.more", Ask.Fraction(n1, d1), Ask.Fraction(a, l), Ask.Fraction(n2, d2), Ask.Fraction(b, l), first ? Ask.Fraction(n1, d1) : Ask.Fraction(n2, d2), first ? a : b, first ? b : a);
    }

    public static Question AddDifferent(Question question, int n1, int d1, int n2, int d2)
    {
        int l = d1 / Ask.Gcd(d1, d2) * d2;
        int a = n1 * (l / d1);
        int b = n2 * (l / d2);
        int total = a + b;
        // A reducible sum gets the longer key with its divisor: 1/2 + 1/6 = 4/6, which divided by
        // 2 gives 2/3.
        int g = Ask.Gcd(total, l);
        return g == 1
            ? question.Because("q.why.pizza.add", Ask.Fraction(n1, d1), Ask.Fraction(a, l), Ask.Fraction(n2, d2), Ask.Fraction(b, l), a, b, total, Ask.Fraction(total, l))
            : question.Because("q.why.pizza.add_simpler", Ask.Fraction(n1, d1), Ask.Fraction(a, l), Ask.Fraction(n2, d2), Ask.Fraction(b, l), a, b, total, Ask.Fraction(total, l), g, Ask.Fraction(total / g, l / g));
    }
}
