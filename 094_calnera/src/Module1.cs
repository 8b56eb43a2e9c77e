/*
 * Static unsafe helpers that mostly reinterpret a pointer and hand it on to another Module1
 * member, or read, zero or return the 8-byte value at offset 0 of the pointed-to object.
 * Setter-style members for several filter types all route into mmw, mmx, mmy, mmz or mna on an
 * itk.ProcessObject*. Getters fetch outputs by fixed index through hlw. A few members compute real
 * results: gvs picks an allocator by size, gwq maps mode bits to flags, the idh family finds the
 * next number with only 2, 3 and 5 as prime factors, and kte rewrites a signed 64-bit bit pattern.
 * None of these members keeps state of its own between calls.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable RCS1075, CA1861, CA1065, IDE1006

internal partial class Module1
{
    /// <summary>
    /// Empty body: the argument is never read, so any pointer, including null, is accepted.
    /// </summary>
    internal static unsafe void gvl(std.bv* a) { return; }
    internal static unsafe void gvm(std.bw._Bxty* a) { return; }
    /// <summary>
    /// Returns a fixed limit equal to long.MaxValue as an unsigned value; the argument is never
    /// read.
    /// </summary>
    internal static unsafe ulong gvr(std.bk* a) { return 9223372036854775807UL; }
    /// <summary>
    /// Allocates _Count bytes, choosing the routine by size, and returns the block as sbyte*.
    /// </summary>
    internal static unsafe sbyte* gvs(std.bx* a, ulong _Count)
    {
        void* raw;
        // A zero count allocates nothing and yields null, so callers must accept null for an empty
        // request.
        if (_Count == 0UL)
            raw = null;
        else if (_Count >= 4096UL)
            raw = gvt(_Count);
        else
            raw = @new(_Count);
        return (sbyte*)raw;
    }
    /// <summary>
    /// Treats a as a std.bw* with no offset change and returns what gvn gives for it.
    /// </summary>
    internal static unsafe sbyte* gwb(std.bk* a) { return gvn((std.bw*)a); }
    /// <summary>
    /// Converts _Mode bits into a separate flag set; each input bit is tested on its own, so the
    /// mapping is not a plain shift.
    /// </summary>
    internal static int gwq(int _Mode)
    {
        int flags = 0;
        // Flag 4 is set when mode bit 1 is clear, and assigning here also clears everything else.
        // Mode 3 has bits 1 and 2 set and yields 0 overall.
        flags = ((_Mode & 1) == 0) ? 4 : 0;
        // Flag 2 is added when mode bit 2 is clear. For mode 0 the result is 4 | 2 = 6.
        if ((_Mode & 2) == 0)
            flags |= 2;
        // Mode bit 8 passes through unchanged as flag 8.
        if ((_Mode & 8) != 0)
            flags |= 8;
        // Mode bit 4 moves up to flag 16. Mode 12 (bits 4 and 8 set, 1 and 2 clear) gives 4 | 2 |
        // 8 | 16 = 30, and mode 5 gives 2 | 16 = 18.
        if ((_Mode & 4) != 0)
            flags |= 16;
        return flags;
    }
    /// <summary>
    /// Empty placement-style delete: none of its three arguments is read.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, l.__clr_placement_new_t A_2) { return; }
    /// <summary>
    /// Reads the 8 bytes at the start of a as an address and returns it as a LightObject*, so a
    /// must point at memory whose first field holds that pointer.
    /// </summary>
    internal static unsafe itk.LightObject* gxj(itk.bp* a) { return (itk.LightObject*)(*((long*)a)); }
    internal static unsafe void gxp(itk.fo* a) { return; }
    /// <summary>
    /// Passes v, reinterpreted as fs*, together with os to hjw, then returns os so another call can
    /// use the same stream.
    /// </summary>
    internal static unsafe std.bo* gxs(std.bo* os, itk.fo* v)
    {
        hjw((fs*)v, os);
        return os;
    }
    /// <summary>
    /// Returns the constant 1 whatever a points to; gza, gzy and haw do the same for their own
    /// types.
    /// </summary>
    internal static unsafe uint gyc(itk.ft* a) { return 1U; }
    /// <summary>
    /// Reinterprets a as itk.fn* and hands it to gxg; gzc, haa and hay do the same for fw, fz and
    /// gc.
    /// </summary>
    internal static unsafe void gye(itk.ft* a)
    {
        gxg((itk.fn*)a);
        return;
    }
    /// <summary>
    /// Ignores a and returns whatever mgl returns; gzt, har and hbp follow the same form.
    /// </summary>
    internal static unsafe itk.ImageRegionSplitterBase* gyv(itk.fv* a) { return mgl(); }
    internal static unsafe uint gza(itk.fw* a) { return 1U; }
    internal static unsafe void gzc(itk.fw* a)
    {
        gxg((itk.fn*)a);
        return;
    }
    internal static unsafe itk.ImageRegionSplitterBase* gzt(itk.fy* a) { return mgl(); }
    internal static unsafe uint gzy(itk.fz* a) { return 1U; }
    internal static unsafe void haa(itk.fz* a)
    {
        gxg((itk.fn*)a);
        return;
    }
    internal static unsafe itk.ImageRegionSplitterBase* har(itk.gb* a) { return mgl(); }
    internal static unsafe uint haw(itk.gc* a) { return 1U; }
    internal static unsafe void hay(itk.gc* a)
    {
        gxg((itk.fn*)a);
        return;
    }
    internal static unsafe itk.ImageRegionSplitterBase* hbp(itk.ge* a) { return mgl(); }
    /// <summary>
    /// Empty bodies from here down to hey: each call returns at once without reading its argument.
    /// </summary>
    internal static unsafe void hbu(itk.ge* a) { return; }
    internal static unsafe void hbv(itk.ge* a) { return; }
    internal static unsafe void hcv(itk.gb* a) { return; }
    internal static unsafe void hcw(itk.gb* a) { return; }
    internal static unsafe void hdw(itk.fy* a) { return; }
    internal static unsafe void hdx(itk.fy* a) { return; }
    internal static unsafe void hex(itk.fv* a) { return; }
    internal static unsafe void hey(itk.fv* a) { return; }

    internal static unsafe void hfv(fs* a) { return; }
    /// <summary>
    /// Reads the pointer stored in r's first 8 bytes and calls the hia overload that takes an
    /// itk.gd*, returning its result. r must be non-null because it is dereferenced directly.
    /// </summary>
    internal static unsafe itk.gy* hia(itk.gy* a, itk.gy* r)
    {
        itk.gd* rhs = (itk.gd*)(*((long*)r));
        return hia(a, rhs);
    }
    /// <summary>
    /// Same forwarding as hia: the pointer held at offset 0 of r is passed on as an itk.ga*.
    /// </summary>
    internal static unsafe itk.gx* hij(itk.gx* a, itk.gx* r)
    {
        itk.ga* rhs = (itk.ga*)(*((long*)r));
        return hij(a, rhs);
    }
    /// <summary>
    /// Same forwarding: r's first 8 bytes are reread as an itk.fx* for the his overload.
    /// </summary>
    internal static unsafe itk.gw* his(itk.gw* a, itk.gw* r)
    {
        itk.fx* rhs = (itk.fx*)(*((long*)r));
        return his(a, rhs);
    }
    /// <summary>
    /// Same forwarding: r's stored pointer becomes an itk.fu* for the hjb overload.
    /// </summary>
    internal static unsafe itk.gv* hjb(itk.gv* a, itk.gv* r)
    {
        itk.fu* rhs = (itk.fu*)(*((long*)r));
        return hjb(a, rhs);
    }
    /// <summary>
    /// Pure reinterpretation: the address is returned unchanged, typed as fs*.
    /// </summary>
    internal static unsafe fs* hjj(itk.fo* a) { return (fs*)a; }
    /// <summary>
    /// Passes the byte range bounded by _First and _Last, together with _Dest, to hkv and returns
    /// the destination pointer hkv hands back; the ushort, uint and float forms below use hkw, hkx
    /// and hky.
    /// </summary>
    internal static unsafe byte* hjr(byte* _First, byte* _Last, byte* _Dest)
    {
        _Dest = hkv(_First, _Last, _Dest);
        return _Dest;
    }
    internal static unsafe ushort* hjs(ushort* _First, ushort* _Last, ushort* _Dest)
    {
        _Dest = hkw(_First, _Last, _Dest);
        return _Dest;
    }
    internal static unsafe uint* hjt(uint* _First, uint* _Last, uint* _Dest)
    {
        _Dest = hkx(_First, _Last, _Dest);
        return _Dest;
    }
    internal static unsafe float* hju(float* _First, float* _Last, float* _Dest)
    {
        _Dest = hky(_First, _Last, _Dest);
        return _Dest;
    }
    /// <summary>
    /// Forwards a, reinterpreted as ea*, to mfy.
    /// </summary>
    internal static unsafe void hkf(hk* a) { mfy((ea*)a); }
    /// <summary>
    /// Clears the 8-byte slot at the start of a and returns a itself, so the stored pointer reads
    /// as null afterwards; hkl, hko and hkr do the same for their types.
    /// </summary>
    internal static unsafe itk.gy* hki(itk.gy* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe itk.gx* hkl(itk.gx* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe itk.gw* hko(itk.gw* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe itk.gv* hkr(itk.gv* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe void delete(void* A_0, void* A_1, aa.__clr_placement_new_t A_2) { return; }
    /// <summary>
    /// Byte limits: hlh gives byte.MaxValue, while hli and hlj both give 0.
    /// </summary>
    internal static byte hlh() { return byte.MaxValue; }
    internal static byte hli() { return 0; }
    internal static byte hlj() { return 0; }
    /// <summary>
    /// ushort limits: hlk gives ushort.MaxValue, and hll and hlm give 0.
    /// </summary>
    internal static ushort hlk() { return ushort.MaxValue; }
    internal static ushort hll() { return 0; }
    internal static ushort hlm() { return 0; }
    internal static uint hln() { return uint.MaxValue; }
    internal static uint hlo() { return 0U; }
    internal static uint hlp() { return 0U; }
    /// <summary>
    /// hlr returns float.MinValue, the most negative finite float, not the smallest positive one;
    /// hls returns 0.
    /// </summary>
    internal static float hlq() { return float.MaxValue; }
    internal static float hlr() { return float.MinValue; }
    internal static float hls() { return 0f; }
    internal static double hlt() { return double.MaxValue; }
    internal static double hlu() { return double.MinValue; }
    internal static ulong hlv() { return 0UL; }
    /// <summary>
    /// Loads the address stored in the iterator's first 8 bytes and steps 32 bytes past it,
    /// returning that location as a std.bk*.
    /// </summary>
    internal static unsafe std.bk* hly(itk.DataObjectIterator* a) { return (std.bk*)(*((long*)a) + 32L); }
    /// <summary>
    /// Indexes a buffer of 8-byte slots whose base address sits in a's first 8 bytes; with base B
    /// and _Pos 3 the result is B + 24. _Pos is not checked against any length.
    /// </summary>
    internal static unsafe ulong* hmq(std.dq* a, ulong _Pos) { return (ulong*)((long)(_Pos * 8UL) + *((long*)a)); }

    /// <summary>
    /// Reinterprets a as itk.jx* and sends os and indent on to hna.
    /// </summary>
    internal static unsafe void hmt(itk.jw* a, std.bo* os, itk.Indent indent)
    {
        hna((itk.jx*)a, os, indent);
    }
    /// <summary>
    /// Sets an input at an explicit index by routing the image, as a DataObject*, to mmw on the
    /// filter viewed as a ProcessObject.
    /// </summary>
    internal static unsafe void hnm(itk.jz* a, uint __unnamed000, itk.ft* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Index-free form of hnm: always targets slot 0 through mmw.
    /// </summary>
    internal static unsafe void hnm(itk.jz* a, itk.ft* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    /// <summary>
    /// The hnn/hno/hnp/hnq members map one-to-one onto mmx, mmy, mmz and mna, so every behaviour
    /// lives in those callees.
    /// </summary>
    internal static unsafe void hnn(itk.jz* a, itk.ft* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void hno(itk.jz* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void hnp(itk.jz* a, itk.ft* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void hnq(itk.jz* a)
    {
        mna((itk.ProcessObject*)a);
    }

    /// <summary>
    /// Turns id into the value idi computes for a and calls the other hnz overload with it.
    /// </summary>
    internal static unsafe itk.kb* hnz(itk.Statistics.ka* a, ulong id)
    {
        return hnz(a, idi(a, id));
    }



    /// <summary>
    /// Reinterprets a as itk.kg* and forwards the stream and indent to hoo.
    /// </summary>
    internal static unsafe void hoh(itk.kf* a, std.bo* os, itk.Indent indent)
    {
        hoo((itk.kg*)a, os, indent);
    }
    /// <summary>
    /// Same input routing as hnm, here for itk.ki* filters taking itk.fw* images: explicit index to
    /// mmw.
    /// </summary>
    internal static unsafe void hou(itk.ki* a, uint __unnamed000, itk.fw* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Slot 0 is implied when no index is given.
    /// </summary>
    internal static unsafe void hou(itk.ki* a, itk.fw* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    internal static unsafe void hov(itk.ki* a, itk.fw* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void how(itk.ki* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void hox(itk.ki* a, itk.fw* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void hoy(itk.ki* a)
    {
        mna((itk.ProcessObject*)a);
    }

    /// <summary>
    /// Reinterprets a as itk.kk* and forwards the stream and indent to hpm.
    /// </summary>
    internal static unsafe void hpf(itk.kj* a, std.bo* os, itk.Indent indent)
    {
        hpm((itk.kk*)a, os, indent);
    }
    /// <summary>
    /// Input routing for itk.km* with itk.fz* images: explicit index to mmw.
    /// </summary>
    internal static unsafe void hps(itk.km* a, uint __unnamed000, itk.fz* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Index-free form, always slot 0.
    /// </summary>
    internal static unsafe void hps(itk.km* a, itk.fz* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    internal static unsafe void hpt(itk.km* a, itk.fz* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void hpu(itk.km* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void hpv(itk.km* a, itk.fz* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void hpw(itk.km* a)
    {
        mna((itk.ProcessObject*)a);
    }

    /// <summary>
    /// Reinterprets a as itk.ko* and forwards the stream and indent to hqk.
    /// </summary>
    internal static unsafe void hqd(itk.kn* a, std.bo* os, itk.Indent indent)
    {
        hqk((itk.ko*)a, os, indent);
    }
    /// <summary>
    /// Input routing for itk.kq* with itk.gc* images: explicit index to mmw.
    /// </summary>
    internal static unsafe void hqq(itk.kq* a, uint __unnamed000, itk.gc* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Index-free form, always slot 0.
    /// </summary>
    internal static unsafe void hqq(itk.kq* a, itk.gc* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    internal static unsafe void hqr(itk.kq* a, itk.gc* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void hqs(itk.kq* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void hqt(itk.kq* a, itk.gc* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void hqu(itk.kq* a)
    {
        mna((itk.ProcessObject*)a);
    }
    /// <summary>
    /// DataObject* overloads from here on take an already general input and pass it straight to mmz
    /// or mmx, with no image-type conversion.
    /// </summary>
    internal static unsafe void hqt(itk.kq* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void hqr(itk.kq* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void hpv(itk.km* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void hpt(itk.km* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void hox(itk.ki* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void hov(itk.ki* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void hxk(itk.Statistics.ka* a) { return; }
    internal static unsafe void hnp(itk.jz* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void hnn(itk.jz* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    /// <summary>
    /// Calls jdo with all four arguments plus a default-initialised std.ix as its fifth argument.
    /// </summary>
    internal static unsafe void ibj(itk.fk* inImage, itk.fk* outImage, itk.fm* inRegion, itk.fm* outRegion)
    {
        std.ix _default = default;
        jdo(inImage, outImage, inRegion, outRegion, _default);
    }

    /// <summary>
    /// Returns the smallest value at or above n whose only prime factors are 2, 3 and 5, and
    /// ignores a. For n = 7 the search rejects 7 and returns 8; for n = 11 it rejects 11 and
    /// returns 12.
    /// </summary>
    internal static unsafe int idh(itk.jw* a, int n)
    {
        int factor;
        int remainder;
        int step;
        // Starting one below n lets the loop's first increment test n itself.
        int candidate = n - 1;
        do
        {
            candidate++;
            remainder = candidate;
            // The factor update runs factor through 2, 3 and 5: factor += step++ adds 1, then 2,
            // and the loop stops once step passes 3.
            for (factor = 2, step = 1; step <= 3; factor += step++)
            {
                if (remainder % factor == 0)
                {
                    // Strips every power of the current factor, so 12 becomes 3 after the 2s and 1
                    // after the 3.
                    do
                    {
                        remainder /= factor;
                    }
                    while (remainder % factor == 0);
                }
            }
        }
        while (remainder != 1);
        // The outer loop ends only when nothing but 2, 3 and 5 divided the candidate. For n = 1
        // this happens at once, because 1 is divisible by none of them.
        return candidate;
    }
    /// <summary>
    /// Same search as idh; a is not read.
    /// </summary>
    internal static unsafe int idp(itk.kf* a, int n)
    {
        int factor;
        int remainder;
        int step;
        int candidate = n - 1;
        do
        {
            candidate++;
            remainder = candidate;
            for (factor = 2, step = 1; step <= 3; factor += step++)
            {
                if (remainder % factor == 0)
                {
                    do
                    {
                        remainder /= factor;
                    }
                    while (remainder % factor == 0);
                }
            }
        }
        while (remainder != 1);
        return candidate;
    }
    /// <summary>
    /// Same search as idh; a is not read.
    /// </summary>
    internal static unsafe int idv(itk.kj* a, int n)
    {
        int factor;
        int remainder;
        int step;
        int candidate = n - 1;
        do
        {
            candidate++;
            remainder = candidate;
            for (factor = 2, step = 1; step <= 3; factor += step++)
            {
                if (remainder % factor == 0)
                {
                    do
                    {
                        remainder /= factor;
                    }
                    while (remainder % factor == 0);
                }
            }
        }
        while (remainder != 1);
        return candidate;
    }
    /// <summary>
    /// Same search as idh; a is not read.
    /// </summary>
    internal static unsafe int iec(itk.kn* a, int n)
    {
        int factor;
        int remainder;
        int step;
        int candidate = n - 1;
        do
        {
            candidate++;
            remainder = candidate;
            for (factor = 2, step = 1; step <= 3; factor += step++)
            {
                if (remainder % factor == 0)
                {
                    do
                    {
                        remainder /= factor;
                    }
                    while (remainder % factor == 0);
                }
            }
        }
        while (remainder != 1);
        return candidate;
    }
    /// <summary>
    /// Always reports true; the U1 marshalling gives it a one-byte boolean form. iho, ijg, iky and
    /// ifv answer the same way.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool iei(itk.lz* a) { return true; }
    /// <summary>
    /// Input routing for itk.mc* with itk.ft* images: explicit index to mmw.
    /// </summary>
    internal static unsafe void iex(itk.mc* a, uint __unnamed000, itk.ft* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Index-free form, always slot 0.
    /// </summary>
    internal static unsafe void iex(itk.mc* a, itk.ft* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    internal static unsafe void iey(itk.mc* a, itk.ft* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void iez(itk.mc* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void ifa(itk.mc* a, itk.ft* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void ifb(itk.mc* a)
    {
        mna((itk.ProcessObject*)a);
    }
    internal static unsafe void iff(itk.mc* a) { return; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ifv(itk.mg* a) { return true; }
    /// <summary>
    /// Input routing for itk.mj* with itk.fw* images: explicit index to mmw.
    /// </summary>
    internal static unsafe void igq(itk.mj* a, uint __unnamed000, itk.fw* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Index-free form, always slot 0.
    /// </summary>
    internal static unsafe void igq(itk.mj* a, itk.fw* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    internal static unsafe void igr(itk.mj* a, itk.fw* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void igs(itk.mj* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void igt(itk.mj* a, itk.fw* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void igu(itk.mj* a)
    {
        mna((itk.ProcessObject*)a);
    }
    internal static unsafe void igy(itk.mj* a) { return; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool iho(itk.mn* a) { return true; }
    /// <summary>
    /// Input routing for itk.mq* with itk.fz* images: explicit index to mmw.
    /// </summary>
    internal static unsafe void iii(itk.mq* a, uint __unnamed000, itk.fz* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Index-free form, always slot 0.
    /// </summary>
    internal static unsafe void iii(itk.mq* a, itk.fz* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    internal static unsafe void iij(itk.mq* a, itk.fz* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void iik(itk.mq* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void iil(itk.mq* a, itk.fz* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void iim(itk.mq* a)
    {
        mna((itk.ProcessObject*)a);
    }
    internal static unsafe void iiq(itk.mq* a) { return; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ijg(itk.mu* a) { return true; }
    /// <summary>
    /// Input routing for itk.mx* with itk.gc* images: explicit index to mmw.
    /// </summary>
    internal static unsafe void ika(itk.mx* a, uint __unnamed000, itk.gc* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }
    /// <summary>
    /// Index-free form, always slot 0.
    /// </summary>
    internal static unsafe void ika(itk.mx* a, itk.gc* image)
    {
        mmw((itk.ProcessObject*)a, 0UL, (itk.DataObject*)image);
    }
    internal static unsafe void ikb(itk.mx* a, itk.gc* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void ikc(itk.mx* a)
    {
        mmy((itk.ProcessObject*)a);
    }
    internal static unsafe void ikd(itk.mx* a, itk.gc* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }
    internal static unsafe void ike(itk.mx* a)
    {
        mna((itk.ProcessObject*)a);
    }
    internal static unsafe void iki(itk.mx* a) { return; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool iky(itk.nb* a) { return true; }
    /// <summary>
    /// Keeps only the low 32 bits of the first 8 bytes; a stored 0x1_0000_0005 gives 5.
    /// </summary>
    internal static unsafe uint ilm(itk.kb* m) { return (uint)(*((long*)m)); }
    internal static unsafe void imf(itk.ni* a) { return; }
    internal static unsafe void ikd(itk.mx* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void ikb(itk.mx* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void inq(itk.mx* a) { return; }
    internal static unsafe void inr(itk.mx* a) { return; }
    internal static unsafe void ioz(itk.nr* a) { return; }

    internal static unsafe void iil(itk.mq* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void iij(itk.mq* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void iqi(itk.mq* a) { return; }
    internal static unsafe void iqj(itk.mq* a) { return; }
    internal static unsafe void irq(itk.nw* a) { return; }
    internal static unsafe void igt(itk.mj* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void igr(itk.mj* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void isz(itk.mj* a) { return; }
    internal static unsafe void ita(itk.mj* a) { return; }
    internal static unsafe void iuk(itk.oc* a) { return; }

    internal static unsafe void ifa(itk.mc* a, itk.DataObject* input) { mmz((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void iey(itk.mc* a, itk.DataObject* input) { mmx((itk.ProcessObject*)a, (itk.DataObject*)input); }
    internal static unsafe void ivt(itk.mc* a) { return; }
    internal static unsafe void ivu(itk.mc* a) { return; }
    /// <summary>
    /// Four getters fetch hlw's results at fixed indices 3, 2, 1 and 0 and cast them to itk.gc*;
    /// each index must already hold an object of that type.
    /// </summary>
    internal static unsafe itk.gc* iyb(itk.kn* a) { return (itk.gc*)hlw((itk.ProcessObject*)a, 3UL); }
    internal static unsafe itk.gc* iyc(itk.kn* a) { return (itk.gc*)hlw((itk.ProcessObject*)a, 2UL); }
    internal static unsafe itk.gc* iyd(itk.kn* a) { return (itk.gc*)hlw((itk.ProcessObject*)a, 1UL); }
    internal static unsafe itk.gc* iye(itk.kn* a) { return (itk.gc*)hlw((itk.ProcessObject*)a, 0UL); }
    /// <summary>
    /// Returns the pointer stored at offset 0 of a, typed as itk.gc*.
    /// </summary>
    internal static unsafe itk.gc* iyg(itk.hc* a) { return (itk.gc*)(*(long*)a); }
    /// <summary>
    /// Same indexed getters for itk.kj*, typed as itk.fz*.
    /// </summary>
    internal static unsafe itk.fz* iyt(itk.kj* a) { return (itk.fz*)hlw((itk.ProcessObject*)a, 3UL); }
    internal static unsafe itk.fz* iyu(itk.kj* a) { return (itk.fz*)hlw((itk.ProcessObject*)a, 2UL); }
    internal static unsafe itk.fz* iyv(itk.kj* a) { return (itk.fz*)hlw((itk.ProcessObject*)a, 1UL); }
    internal static unsafe itk.fz* iyw(itk.kj* a) { return (itk.fz*)hlw((itk.ProcessObject*)a, 0UL); }
    internal static unsafe itk.fz* iyy(itk.he* a) { return (itk.fz*)(*(long*)a); }
    /// <summary>
    /// Same indexed getters for itk.kf*, typed as itk.fw*.
    /// </summary>
    internal static unsafe itk.fw* izl(itk.kf* a) { return (itk.fw*)hlw((itk.ProcessObject*)a, 3UL); }
    internal static unsafe itk.fw* izm(itk.kf* a) { return (itk.fw*)hlw((itk.ProcessObject*)a, 2UL); }
    internal static unsafe itk.fw* izn(itk.kf* a) { return (itk.fw*)hlw((itk.ProcessObject*)a, 1UL); }
    internal static unsafe itk.fw* izo(itk.kf* a) { return (itk.fw*)hlw((itk.ProcessObject*)a, 0UL); }
    internal static unsafe itk.fw* izq(itk.hg* a) { return (itk.fw*)(*(long*)a); }
    /// <summary>
    /// Same indexed getters for itk.jw*, typed as itk.ft*.
    /// </summary>
    internal static unsafe itk.ft* jar(itk.jw* a) { return (itk.ft*)hlw((itk.ProcessObject*)a, 3UL); }
    internal static unsafe itk.ft* jas(itk.jw* a) { return (itk.ft*)hlw((itk.ProcessObject*)a, 2UL); }
    internal static unsafe itk.ft* jat(itk.jw* a) { return (itk.ft*)hlw((itk.ProcessObject*)a, 1UL); }
    internal static unsafe itk.ft* jau(itk.jw* a) { return (itk.ft*)hlw((itk.ProcessObject*)a, 0UL); }
    internal static unsafe itk.ft* jaw(itk.hi* a) { return (itk.ft*)(*(long*)a); }
    internal static unsafe void jaz(std.oy* a) { kbo(a); return; }
    internal static unsafe void jbb(std.dq* a) { kbp(a); return; }
    /// <summary>
    /// Doubles x, subtracts it from -0.5, passes the result to mht, shifts that right by one bit,
    /// negates it and returns it as uint. For x = 2 mht receives -4.5.
    /// </summary>
    internal static uint jdp(double x) { return (uint)(-(mht((-0.5 - (x * 2.0))) >> 1)); }
    internal static unsafe itk.iv* jfs(itk.iv* a) { return a; }
    /// <summary>
    /// Each of these getters reads the pointer at offset 0 and retypes it; the paired ones, jog/joh
    /// and jxc/jxd for example, give identical results.
    /// </summary>
    internal static unsafe itk.pu* jlf(itk.sc* a) { return (itk.pu*)(*(long*)a); }
    internal static unsafe itk.pv* jll(itk.sd* a) { return (itk.pv*)(*(long*)a); }
    internal static unsafe itk.pw* jlq(itk.se* a) { return (itk.pw*)(*(long*)a); }
    internal static unsafe itk.py* jmg(itk.sf* a) { return (itk.py*)(*(long*)a); }
    internal static unsafe itk.nm* jog(itk.sl* a) { return (itk.nm*)(*(long*)a); }
    internal static unsafe itk.nm* joh(itk.sl* a) { return (itk.nm*)(*(long*)a); }
    internal static unsafe itk.no* joj(itk.sm* a) { return (itk.no*)(*(long*)a); }
    internal static unsafe itk.no* jok(itk.sm* a) { return (itk.no*)(*(long*)a); }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jsx(itk.ra* a) { return false; }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool jtb(itk.tp* a) { return true; }
    internal static unsafe itk.lu* jxc(itk.nd* a) { return (itk.lu*)(*(long*)a); }
    internal static unsafe itk.lu* jxd(itk.nd* a) { return (itk.lu*)(*(long*)a); }
    internal static unsafe itk.lv* jxf(itk.ne* a) { return (itk.lv*)(*(long*)a); }
    internal static unsafe itk.lv* jxg(itk.ne* a) { return (itk.lv*)(*(long*)a); }
    internal static unsafe itk.lw* jxi(itk.nf* a) { return (itk.lw*)(*(long*)a); }
    internal static unsafe itk.lw* jxj(itk.nf* a) { return (itk.lw*)(*(long*)a); }
    internal static unsafe itk.lx* jxl(itk.ng* a) { return (itk.lx*)(*(long*)a); }
    internal static unsafe itk.lx* jxm(itk.ng* a) { return (itk.lx*)(*(long*)a); }
    internal static unsafe void jxq(itk.Functor.uh* a) { return; }
    internal static unsafe void jxu(itk.Functor.uj* a) { return; }
    internal static unsafe void jyc(itk.Functor.um* a) { return; }
    internal static unsafe void jyg(itk.Functor.uo* a) { return; }
    internal static unsafe void jyo(itk.Functor.ur* a) { return; }
    internal static unsafe void jys(itk.Functor.ut* a) { return; }
    internal static unsafe void jza(itk.Functor.uw* a) { return; }
    internal static unsafe void jze(itk.Functor.uy* a) { return; }
    internal static unsafe void jzh(std.uz* a) { kmp(a); return; }
    internal static unsafe void jzj(std.va* a) { kmr(a); return; }
    internal static unsafe void kaa(itk.Functor.oh* a) { return; }
    internal static unsafe void kae(itk.Functor.ve* a) { return; }
    /// <summary>
    /// Zeroes the first 8 bytes of a without returning anything; kmw, kmy, kna, kng and kre do the
    /// same.
    /// </summary>
    internal static unsafe void kbe(itk.vi* a) { (*(long*)a) = 0L; return; }
    internal static unsafe itk.fk* kbf(itk.lq* a) { return (itk.fk*)(*(long*)a); }
    /// <summary>
    /// Clears a's stored pointer and returns a, matching hki.
    /// </summary>
    internal static unsafe itk.lq* kbg(itk.lq* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe void kbu(itk.vn* a) { kfv((itk.vv*)a); return; }
    /// <summary>
    /// Forwards the long range and destination to kse and returns the pointer kse gives back.
    /// </summary>
    internal static unsafe long* kgd(long* _First, long* _Last, long* _Dest)
    {
        _Dest = kse(_First, _Last, _Dest);
        return _Dest;
    }
    internal static unsafe void kju(itk.Functor.wc* a) { return; }
    internal static unsafe void kjy(itk.Functor.we* a) { return; }
    internal static unsafe void kkc(itk.Functor.wg* a) { return; }
    internal static unsafe void kkg(itk.Functor.wi* a) { return; }
    internal static unsafe void kkk(itk.Functor.wk* a) { return; }
    internal static unsafe void kkq(itk.Functor.wm* a) { return; }
    internal static unsafe void kkw(itk.Functor.wo* a) { return; }
    internal static unsafe void kli(itk.Functor.ws* a) { return; }
    internal static unsafe void klm(itk.Functor.wu* a) { return; }
    internal static unsafe void klq(itk.Functor.ww* a) { return; }
    internal static unsafe void klu(itk.Functor.wy* a) { return; }
    internal static unsafe void klz(itk.Functor.xa* a) { return; }
    internal static unsafe void kme(itk.Functor.xc* a) { return; }
    /// <summary>
    /// Zero-and-return helpers: each clears the leading 8-byte slot and hands back the same
    /// address.
    /// </summary>
    internal static unsafe itk.Functor.oh* kmt(itk.Functor.oh* a)
    {
        (*(long*)a) = 0L;
        return a;
    }
    internal static unsafe itk.ln* kmv(itk.ln* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe void kmw(itk.xd* a) { (*(long*)a) = 0L; return; }
    internal static unsafe itk.lo* kmx(itk.lo* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe void kmy(itk.xe* a) { (*(long*)a) = 0L; return; }
    internal static unsafe itk.lp* kmz(itk.lp* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe void kna(itk.xf* a) { (*(long*)a) = 0L; return; }
    internal static unsafe itk.lr* knb(itk.lr* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe void kng(itk.xj* a) { (*(long*)a) = 0L; return; }
    internal static unsafe itk.ju* knj(itk.ju* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe void knn(std.oz* a) { krn(a); return; }
    internal static unsafe std.ps* knq(std.ps* a) { return a; }
    /// <summary>
    /// Forwards the double range and destination to kul and returns its result.
    /// </summary>
    internal static unsafe double* koc(double* _First, double* _Last, double* _Dest)
    {
        _Dest = kul(_First, _Last, _Dest);
        return _Dest;
    }
    /// <summary>
    /// True exactly when kgf reports false for x1 and x2, with 4 and the small constant passed as
    /// fixed extra arguments.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool kom(double x1, double x2) { return !kgf(x1, x2, 4L, 2.2204460492503132E-17); }
    /// <summary>
    /// Reads r's stored pointer as an itk.sa* and calls the kpx overload for that type.
    /// </summary>
    internal static unsafe itk.wa* kpx(itk.wa* a, itk.wa* r)
    {
        itk.sa* rhs = (itk.sa*)(*((long*)r));
        return kpx(a, rhs);
    }
    internal static unsafe itk.wa* kpy(itk.wa* a)
    {
        *((long*)a) = 0L;
        return a;
    }
    internal static unsafe itk.Functor.ve* kqz(itk.Functor.ve* a) { return a; }
    internal static unsafe void kre(itk.xt* a) { (*(long*)a) = 0L; return; }
    /// <summary>
    /// Returns a fixed constant and never reads a; krr does the same with its own value.
    /// </summary>
    internal static unsafe ulong krm(std.oy* a) { return 768614336404564650UL; }
    internal static unsafe ulong krr(std.dq* a) { return 2305843009213693951UL; }
    /// <summary>
    /// Scales x by 2, adds 0.5, passes the sum to mhu and shifts mhu's result right by one bit; for
    /// x = 3 mhu receives 6.5.
    /// </summary>
    internal static double ksj(double x) { return mhu((x * 2.0 + 0.5)) >> 1; }
    /// <summary>
    /// Converts a sign-and-magnitude 64-bit pattern, read from a's first 8 bytes, into an ordinary
    /// two's-complement long.
    /// </summary>
    internal static unsafe long kte(itk.Math.Detail.yd* a)
    {
        ulong bits = (ulong)(*(long*)a);
        bool negative;
        // Tests the top bit, 2^63, which marks the pattern as negative.
        if ((bits & 9223372036854775808UL) == 0)
        {
            negative = false;
        }
        else
        {
            negative = true;
        }
        ulong result;
        if (negative)
        {
            // Unsigned subtraction wraps around: the sign bit plus magnitude 5 gives 2^63 - (2^63
            // + 5), which becomes -5 once cast to long, and the sign bit alone gives 0.
            result = 9223372036854775808UL - bits;
        }
        else
        {
            // Patterns without the sign bit are returned unchanged, so their numeric order is
            // kept.
            result = bits;
        }
        return (long)result;
    }
    /// <summary>
    /// Identity helpers: each returns its argument unchanged with the same type.
    /// </summary>
    internal static unsafe itk.Functor.wc* ktf(itk.Functor.wc* a) { return a; }
    internal static unsafe itk.Functor.we* ktg(itk.Functor.we* a) { return a; }
    internal static unsafe itk.Functor.wg* kth(itk.Functor.wg* a) { return a; }
    internal static unsafe itk.Functor.wi* kti(itk.Functor.wi* a) { return a; }
    internal static unsafe itk.Functor.wk* ktj(itk.Functor.wk* a) { return a; }
    internal static unsafe itk.Functor.wm* ktk(itk.Functor.wm* a) { return a; }
    internal static unsafe itk.Functor.wo* ktl(itk.Functor.wo* a) { return a; }
    internal static unsafe itk.Functor.ws* ktm(itk.Functor.ws* a) { return a; }
    internal static unsafe itk.Functor.wu* ktn(itk.Functor.wu* a) { return a; }
    internal static unsafe itk.Functor.ww* kto(itk.Functor.ww* a) { return a; }
    internal static unsafe itk.Functor.wy* ktp(itk.Functor.wy* a) { return a; }
    internal static unsafe itk.Functor.xa* ktq(itk.Functor.xa* a) { return a; }
}
