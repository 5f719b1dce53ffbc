/*
 * Each letter from A to V appears in upper case and then in lower case, so A is 0, a is 1, V is 42
 * and v is 43. W has no lower-case pair and is 44.
 */
namespace App.Outline
{
    enum DataKind
    {
        A,
        a,
        B,
        b,
        C,
        c,
        D,
        d,
        E,
        e,
        F,
        f,
        G,
        g,
        H,
        h,
        I,
        i,
        J,
        j,
        K,
        k,
        L,
        l,
        M,
        m,
        N,
        n,
        O,
        o,
        P,
        p,
        Q,
        q,
        R,
        r,
        S,
        s,
        T,
        t,
        U,
        u,
        V,
        v,
        W
    }
}
