namespace App.Outline
{
    /// <summary>
    /// Values are implicit from 0 to 44. Inserting or reordering members shifts the numbers of
    /// every later member.
    /// </summary>
    enum DataKind
    {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
        Value5,
        Value6,
        Value7,
        Value8,
        Value9,
        Value10,
        Value11,
        Value12,
        Value13,
        Value14,
        Value15,
        Value16,
        Value17,
        Value18,
        Value19,
        Value20,
        Value21,
        Value22,
        Value23,
        Value24,
        Value25,
        Value26,
        Value27,
        Value28,
        Value29,
        Value30,
        Value31,
        Value32,
        Value33,
        Value34,
        Value35,
        Value36,
        Value37,
        Value38,
        Value39,
        Value40,
        Value41,
        Value42,
        Value43,
        Value44
    }
}
