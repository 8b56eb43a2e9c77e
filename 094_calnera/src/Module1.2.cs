internal partial class Module1
{
    /// <summary>
    /// Returns its argument unchanged, so the caller gets back the same address it passed.
    /// </summary>
    internal static unsafe itk.Functor.xc* ktr(itk.Functor.xc* a)
    {
        return a;
    }

    /// <summary>
    /// Ignores the pointer and returns a fixed count. It equals the limit that kuw, kuz, kwg and
    /// lvh check before multiplying by 24, since 768614336404564650 × 24 = 18446744073709551600
    /// still fits in a ulong.
    /// </summary>
    internal static unsafe ulong ktw(std.uz* a)
    {
        return (ulong)768614336404564650UL;
    }

    /// <summary>
    /// Ignores its argument and returns a fixed count. It equals the limit the 8-byte allocators
    /// kux, kvg, kvo and mbr apply, since 2305843009213693951 × 8 = 18446744073709551608 fits in a
    /// ulong.
    /// </summary>
    internal static unsafe ulong kub(std.va* a)
    {
        return (ulong)2305843009213693951UL;
    }

    /// <summary>
    /// Reads the first 8 bytes as an address and passes it to krn only when it is nonzero. An
    /// object whose slot is zero causes no call.
    /// </summary>
    internal static unsafe void kud(std.yi* a)
    {
        ulong num = (ulong)(*(long*)a);
        if (num != 0UL)
        {
            krn(num);
        }
    }

    /// <summary>
    /// Copies the first 8-byte field of a into b and returns b, so the call can be used as an
    /// expression.
    /// </summary>
    internal static unsafe std.xz* kuf(std.oz* a, std.xz* b)
    {
        *(long*)b = *(long*)a;
        return b;
    }

    /// <summary>
    /// Same nonzero guard as kud, but the stored address goes to kbp.
    /// </summary>
    internal static unsafe void kui(std.yj* a)
    {
        ulong num = (ulong)(*(long*)a);
        if (num != 0UL)
        {
            kbp(num);
        }
    }

    /// <summary>
    /// Only the first element of each argument is used. The long index is converted to double,
    /// multiplied by the first matrix entry and added into the first point coordinate in place.
    /// Example: index 3, matrix 0.5 and point 1.0 give point 2.5. The fourth argument is ignored.
    /// </summary>
    internal static unsafe void kuu(itk.fo* matrix, global::itk.eu* index, global::itk.fb* point, global::itk.Concept.Detail.ji* __unnamed003)
    {
        *(double*)point = *(long*)index * *(double*)matrix + *(double*)point;
    }

    /// <summary>
    /// Returns uninitialized room for _Count elements of 24 bytes each, typed as itk.kb*.
    /// </summary>
    internal static unsafe itk.kb* kuw(std.vw* a, ulong _Count)
    {
        void* result;
        // This bound keeps _Count × 24 inside a ulong. A larger count reaches gve before the
        // multiplication.
        if (_Count > 768614336404564650UL)
        {
            gve();
        }
        ulong num = _Count * 24UL;
        void* ptr;
        // A zero-byte request yields null rather than an allocation, so callers must accept a null
        // buffer for an empty request.
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            // The split is by byte size, not count: 4096 bytes or more go to gvt, smaller requests
            // to @new. For example, 200 elements are 4800 bytes and take gvt, while 100 elements
            // are 2400 bytes and take @new.
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (itk.kb*)result;
    }

    /// <summary>
    /// Same scheme as kuw with 8-byte elements and the 2305843009213693951 bound, returned as
    /// itk.ot*.
    /// </summary>
    internal static unsafe itk.ot* kux(std.vx* a, ulong _Count)
    {
        void* result;
        if (_Count > 2305843009213693951UL)
        {
            gve();
        }
        ulong num = _Count * 8UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (itk.ot*)result;
    }

    /// <summary>
    /// Zeroes the first 8 bytes and returns the same pointer. This leaves the value that the
    /// nonzero checks elsewhere in this class treat as empty.
    /// </summary>
    internal static unsafe itk.xg* kuy(itk.xg* a)
    {
        *(long*)a = 0L;
        return a;
    }

    /// <summary>
    /// Identical to kuw apart from the std.oz* result type: same bound, null on zero and the same
    /// 4096-byte split.
    /// </summary>
    internal static unsafe std.oz* kuz(std.pr* a, ulong _Count)
    {
        void* result;
        if (_Count > 768614336404564650UL)
        {
            gve();
        }
        ulong num = _Count * 24UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (std.oz*)result;
    }

    /// <summary>
    /// Ignores its argument and returns the 8-byte element bound.
    /// </summary>
    internal static unsafe ulong kvf(std.oz* a)
    {
        return (ulong)2305843009213693951UL;
    }

    /// <summary>
    /// 8-byte allocator for ulong arrays, with the same guard, zero-to-null rule and size split as
    /// kux.
    /// </summary>
    internal static unsafe ulong* kvg(std.ps* a, ulong _Count)
    {
        void* result;
        if (_Count > 2305843009213693951UL)
        {
            gve();
        }
        ulong num = _Count * 8UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (ulong*)result;
    }

    internal static unsafe double* kvo(std.xk* a, ulong _Count)
    {
        void* result;
        if (_Count > 2305843009213693951UL)
        {
            gve();
        }
        ulong num = _Count * 8UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (double*)result;
    }

    /// <summary>
    /// Forwards the object address to kvw as void*.
    /// </summary>
    internal static unsafe void kvt(std.ep* a)
    {
        kvw((void*)a);
    }

    /// <summary>
    /// Same fixed 24-byte element bound as ktw.
    /// </summary>
    internal static unsafe ulong kwe(std.ep* a)
    {
        return (ulong)768614336404564650UL;
    }

    /// <summary>
    /// 24-byte allocator typed for FoundRegion arrays, with the same guard and size split as kuw.
    /// </summary>
    internal static unsafe calnera.alignment.FoundRegion* kwg(std.abb* a, ulong _Count)
    {
        void* result;
        if (_Count > 768614336404564650UL)
        {
            gve();
        }
        ulong num = _Count * 24UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (calnera.alignment.FoundRegion*)result;
    }

    /// <summary>
    /// Placement form of delete with an empty body, so nothing is released.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, o.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Ignores its argument and always returns false. The U1 marshalling sends the result to native
    /// callers as a single byte.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool kxe(itk.abl* a)
    {
        return false;
    }

    /// <summary>
    /// Upcasts the filter to ProcessObject and the image to DataObject, then passes both, with the
    /// caller's index, to mmw.
    /// </summary>
    internal static unsafe void kxi(itk.abm* a, uint __unnamed000, global::itk.fw* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }

    /// <summary>
    /// The overload without an index is the same as calling the three-argument form with index 0.
    /// </summary>
    internal static unsafe void kxi(itk.abm* a, global::itk.fw* image)
    {
        mmw((itk.ProcessObject*)a, 0U, (itk.DataObject*)image);
    }

    /// <summary>
    /// Upcasts both pointers and forwards them to mmx. The DataObject overload further down reaches
    /// the same mmx call without the image cast.
    /// </summary>
    internal static unsafe void kxj(itk.abm* a, global::itk.fw* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    /// <summary>
    /// Upcasts the filter and forwards it to mmy.
    /// </summary>
    internal static unsafe void kxk(itk.abm* a)
    {
        mmy((itk.ProcessObject*)a);
    }

    /// <summary>
    /// Upcasts both pointers and forwards them to mmz.
    /// </summary>
    internal static unsafe void kxl(itk.abm* a, global::itk.fw* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    /// <summary>
    /// Upcasts the filter and forwards it to mna.
    /// </summary>
    internal static unsafe void kxm(itk.abm* a)
    {
        mna((itk.ProcessObject*)a);
    }

    /// <summary>
    /// Always returns false, like kxe.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool kxx(itk.abp* a)
    {
        return false;
    }

    /// <summary>
    /// Same wrapper set as kxi through kxm, here for itk.abq filters and itk.fz images. All six
    /// forward to the same mmw, mmx, mmy, mmz and mna helpers.
    /// </summary>
    internal static unsafe void kyb(itk.abq* a, uint __unnamed000, global::itk.fz* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }

    internal static unsafe void kyb(itk.abq* a, global::itk.fz* image)
    {
        mmw((itk.ProcessObject*)a, 0U, (itk.DataObject*)image);
    }

    internal static unsafe void kyc(itk.abq* a, global::itk.fz* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    internal static unsafe void kyd(itk.abq* a)
    {
        mmy((itk.ProcessObject*)a);
    }

    internal static unsafe void kye(itk.abq* a, global::itk.fz* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    internal static unsafe void kyf(itk.abq* a)
    {
        mna((itk.ProcessObject*)a);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool kyq(itk.abt* a)
    {
        return false;
    }

    /// <summary>
    /// The same wrapper set again, for itk.abu filters with itk.gc images.
    /// </summary>
    internal static unsafe void kyu(itk.abu* a, uint __unnamed000, global::itk.gc* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }

    internal static unsafe void kyu(itk.abu* a, global::itk.gc* image)
    {
        mmw((itk.ProcessObject*)a, 0U, (itk.DataObject*)image);
    }

    internal static unsafe void kyv(itk.abu* a, global::itk.gc* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    internal static unsafe void kyw(itk.abu* a)
    {
        mmy((itk.ProcessObject*)a);
    }

    internal static unsafe void kyx(itk.abu* a, global::itk.gc* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    internal static unsafe void kyy(itk.abu* a)
    {
        mna((itk.ProcessObject*)a);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool kzj(itk.abx* a)
    {
        return false;
    }

    /// <summary>
    /// The same wrapper set for itk.aby filters with itk.fk images.
    /// </summary>
    internal static unsafe void kzn(itk.aby* a, uint __unnamed000, global::itk.fk* image)
    {
        mmw((itk.ProcessObject*)a, __unnamed000, (itk.DataObject*)image);
    }

    internal static unsafe void kzn(itk.aby* a, global::itk.fk* image)
    {
        mmw((itk.ProcessObject*)a, 0U, (itk.DataObject*)image);
    }

    internal static unsafe void kzo(itk.aby* a, global::itk.fk* image)
    {
        mmx((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    internal static unsafe void kzp(itk.aby* a)
    {
        mmy((itk.ProcessObject*)a);
    }

    internal static unsafe void kzq(itk.aby* a, global::itk.fk* image)
    {
        mmz((itk.ProcessObject*)a, (itk.DataObject*)image);
    }

    internal static unsafe void kzr(itk.aby* a)
    {
        mna((itk.ProcessObject*)a);
    }

    /// <summary>
    /// These overloads take a plain DataObject. Only the filter pointer is upcast and the input
    /// passes through as is, so any data object, not just the typed image, reaches mmz or mmx.
    /// </summary>
    internal static unsafe void kzq(itk.aby* a, global::itk.DataObject* input)
    {
        mmz((itk.ProcessObject*)a, input);
    }

    internal static unsafe void kzo(itk.aby* a, global::itk.DataObject* input)
    {
        mmx((itk.ProcessObject*)a, input);
    }

    internal static unsafe void kyx(itk.abu* a, global::itk.DataObject* input)
    {
        mmz((itk.ProcessObject*)a, input);
    }

    internal static unsafe void kyv(itk.abu* a, global::itk.DataObject* input)
    {
        mmx((itk.ProcessObject*)a, input);
    }

    internal static unsafe void kye(itk.abq* a, global::itk.DataObject* input)
    {
        mmz((itk.ProcessObject*)a, input);
    }

    internal static unsafe void kyc(itk.abq* a, global::itk.DataObject* input)
    {
        mmx((itk.ProcessObject*)a, input);
    }

    internal static unsafe void kxl(itk.abm* a, global::itk.DataObject* input)
    {
        mmz((itk.ProcessObject*)a, input);
    }

    internal static unsafe void kxj(itk.abm* a, global::itk.DataObject* input)
    {
        mmx((itk.ProcessObject*)a, input);
    }

    /// <summary>
    /// Byte inequality, returned as one byte under U1 marshalling.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool lgp(byte x1, byte x2)
    {
        return x1 != x2;
    }

    /// <summary>
    /// Same inequality for 16-bit values.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool lgq(ushort x1, ushort x2)
    {
        return x1 != x2;
    }

    /// <summary>
    /// Same inequality for 32-bit values.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool lgr(uint x1, uint x2)
    {
        return x1 != x2;
    }

    /// <summary>
    /// Compares only the first 8-byte field of each object, so the two are unequal exactly when
    /// that field differs.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool lim(std.acn* a, std.acn* _Right)
    {
        return *(long*)a != *(long*)_Right;
    }

    /// <summary>
    /// Reads the first field as an address and returns the address 16 bytes past it. There is no
    /// null check, so a zero field yields address 16.
    /// </summary>
    internal static unsafe itk.bp* lio(std.aco* a)
    {
        return (itk.bp*)(*(long*)a + 16L);
    }

    /// <summary>
    /// Takes a functor pointer and does nothing; the four methods that follow behave the same way.
    /// </summary>
    internal static unsafe void ljd(itk.Functor.acr* a)
    {
    }

    internal static unsafe void lji(itk.Functor.act* a)
    {
    }

    internal static unsafe void ljn(itk.Functor.acv* a)
    {
    }

    internal static unsafe void ljs(itk.Functor.acx* a)
    {
    }

    internal static unsafe void ljy(itk.Functor.acz* a)
    {
    }

    /// <summary>
    /// Copies the first 8-byte field of a into b and returns b, like kuf.
    /// </summary>
    internal static unsafe std.aco* lkb(std.ada* a, std.aco* b)
    {
        *(long*)b = *(long*)a;
        return b;
    }

    /// <summary>
    /// Forwards to llv.
    /// </summary>
    internal static unsafe void lkd(std.ada* a)
    {
        llv(a);
    }

    /// <summary>
    /// Passes both floats to lna together with the fixed arguments 4 and 1.1920929E-08f and returns
    /// lna's answer.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool lkn(float x1, float x2)
    {
        return lna(x1, x2, 4, 1.1920929E-08f);
    }

    /// <summary>
    /// Zeroes the first 8-byte field and returns the same pointer; lmk, lmm, lmo and lmq below do
    /// the same for their types.
    /// </summary>
    internal static unsafe itk.acf* llu(itk.acf* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe itk.ol* lmk(itk.ol* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe itk.oo* lmm(itk.oo* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe itk.oq* lmo(itk.oq* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe itk.ow* lmq(itk.ow* a)
    {
        *(long*)a = 0L;
        return a;
    }

    /// <summary>
    /// Forwards the range and destination to lmz and returns the destination pointer lmz hands
    /// back.
    /// </summary>
    internal static unsafe byte* lms(byte* _First, byte* _Last, byte* _Dest)
    {
        _Dest = lmz(_First, _Last, _Dest);
        return _Dest;
    }

    /// <summary>
    /// Maps a stored 32-bit pattern to an int. Non-negative values pass through. A value with the
    /// sign bit set is replaced by 2^31 minus its unsigned form, truncated to 32 bits.
    /// </summary>
    internal static unsafe int lnb(itk.Math.Detail.adn* a)
    {
        uint num = (uint)(*(int*)a);
        // Shifting the sign bit down to bit 0 tests whether the stored int is negative.
        bool flag = (byte)((int)num >> 31) != 0;
        uint num2;
        if (flag)
        {
            // Worked case: a stored 0x80000005 is 2147483653 unsigned. 2147483648 − 2147483653
            // wraps, truncation to 32 bits leaves 0xFFFFFFFB, and the method returns −5. A stored
            // 0x80000000 gives 0.
            num2 = (uint)(2147483648UL - (ulong)num);
        }
        else
        {
            num2 = num;
        }
        return (int)num2;
    }

    /// <summary>
    /// Another placement delete with an empty body.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, q.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Takes an exception pointer and does nothing.
    /// </summary>
    internal static unsafe void lno(std.exception* A_0)
    {
    }

    /// <summary>
    /// Same nonzero-guarded release as kud, but the stored address goes to lnr.
    /// </summary>
    internal static unsafe void lnt(boost.detail.shared_count* a)
    {
        ulong num = (ulong)(*(long*)a);
        if (num != 0UL)
        {
            lnr(num);
        }
    }

    /// <summary>
    /// Reinterprets the pointer as std.aey* and goes through lor.
    /// </summary>
    internal static unsafe void loa(std.aet* a)
    {
        lor((std.aey*)a);
    }

    /// <summary>
    /// lom, loo, lop and loq each forward their pointer unchanged to lpr, lps, lpt and lpu
    /// respectively.
    /// </summary>
    internal static unsafe void lom(std.afd* a)
    {
        lpr(a);
    }

    internal static unsafe void loo(std.aff* a)
    {
        lps(a);
    }

    internal static unsafe void lop(std.afg* a)
    {
        lpt(a);
    }

    internal static unsafe void loq(std.afh* a)
    {
        lpu(a);
    }

    /// <summary>
    /// Passes one address under two pointer types, so lpo sees the same object both as std.afm and
    /// as std.afs.
    /// </summary>
    internal static unsafe void lor(std.aey* a)
    {
        lpo((std.afm*)a, (std.afs*)a);
    }

    /// <summary>
    /// Forwards to lqa.
    /// </summary>
    internal static unsafe void lov(std.adr* a)
    {
        lqa(a);
    }

    /// <summary>
    /// The dl slot holds a GCHandle stored as a 64-bit integer. This rebuilds the handle from that
    /// integer and retargets it to t without allocating a new handle.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe dl* lox(dl* a, global::System.ValueType t)
    {
        global::System.Runtime.InteropServices.GCHandle gchandle = (global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a);
        gchandle.Target = t;
        return a;
    }

    /// <summary>
    /// Frees the stored GCHandle, then zeroes the slot so it no longer carries the released
    /// handle's value.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void loy(dl* a)
    {
        global::System.Runtime.InteropServices.GCHandle gchandle = (global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a);
        gchandle.Free();
        *(long*)a = 0L;
    }

    /// <summary>
    /// Copy form: allocates a new handle to the object r refers to, so a and r own separate handles
    /// and freeing one leaves the other usable. a's previous contents are overwritten, not freed,
    /// so a should not already own a handle.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe dl* loz(dl* a, dl* r)
    {
        global::System.Runtime.InteropServices.GCHandle gchandle = (global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)r);
        global::System.IntPtr value = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(gchandle.Target);
        *(long*)a = (long)value.ToPointer();
        return a;
    }

    /// <summary>
    /// Default form: allocates a handle with a null target, which lox can later retarget.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe dl* loz(dl* a)
    {
        global::System.IntPtr value = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)a = (long)value.ToPointer();
        return a;
    }

    /// <summary>
    /// Returns the stored handle's target cast to Tile. A null target comes back as null; a target
    /// of another type makes the cast throw.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe global::calnera.alignment.Tile lpa(dm* a)
    {
        return (global::calnera.alignment.Tile)((global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Same body as lpa.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe global::calnera.alignment.Tile lpb(dm* a)
    {
        return (global::calnera.alignment.Tile)((global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Tile counterpart of lox: retargets the existing handle in place.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe dm* lpc(dm* a, global::calnera.alignment.Tile t)
    {
        global::System.Runtime.InteropServices.GCHandle gchandle = (global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a);
        gchandle.Target = t;
        return a;
    }

    /// <summary>
    /// Tile counterpart of loy: frees the handle and zeroes the slot.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void lpd(dm* a)
    {
        global::System.Runtime.InteropServices.GCHandle gchandle = (global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a);
        gchandle.Free();
        *(long*)a = 0L;
    }

    /// <summary>
    /// Tile copy form: allocates a new handle to the same Tile and overwrites a's prior contents
    /// without freeing them.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe dm* lpe(dm* a, dm* r)
    {
        global::System.Runtime.InteropServices.GCHandle gchandle = (global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)r);
        global::System.IntPtr value = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(gchandle.Target);
        *(long*)a = (long)value.ToPointer();
        return a;
    }

    /// <summary>
    /// Tile default form: allocates a new handle with a null target.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe dm* lpe(dm* a)
    {
        global::System.IntPtr value = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)a = (long)value.ToPointer();
        return a;
    }

    /// <summary>
    /// Stores only _Parg in the first field; the container argument is ignored.
    /// </summary>
    internal static unsafe std.afe* lpq(std.afe* a, boost.detail.adt* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)a = (long)_Parg;
        return a;
    }

    /// <summary>
    /// First passes the object and its stored pointer to lqw, then deletes that pointer as a
    /// 40-byte block. The pointer must be handed to lqw before its memory is released.
    /// </summary>
    internal static unsafe void lpu(std.afh* a)
    {
        lqw((std.agq*)a, *(long*)a);
        delete((void*)(*(long*)a), (ulong)40UL);
    }

    /// <summary>
    /// Returns the handle's target cast to ValueType, or null when the target is null.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe global::System.ValueType lqb(dl* a)
    {
        return (global::System.ValueType)((global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Reinterprets the pointer as std.afd* and forwards it to lpr.
    /// </summary>
    internal static unsafe void lqc(std.afw* a)
    {
        lpr((std.afd*)a);
    }

    /// <summary>
    /// Two iterators compare unequal when their first 8-byte fields differ.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool lqm(boost.iterators.agc* lhs, boost.iterators.agc* rhs)
    {
        return *(long*)lhs != *(long*)rhs;
    }

    /// <summary>
    /// Same comparison for the agi iterator type.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool lqp(boost.iterators.agi* lhs, boost.iterators.agi* rhs)
    {
        return *(long*)lhs != *(long*)rhs;
    }

    /// <summary>
    /// Both branches do the same wrapping subtraction rhs − lhs, and the negation turns it into lhs
    /// − rhs. Example: lhs 0x1010 and rhs 0x1000 give 16. The result is in units of the stored
    /// values, with no division by an element size.
    /// </summary>
    internal static unsafe long lqx(boost.iterators.agc* lhs, boost.iterators.agc* rhs)
    {
        ulong num = (ulong)(*(long*)rhs);
        ulong num2 = (ulong)(*(long*)lhs);
        ulong num3;
        if (num >= num2)
        {
            num3 = num - num2;
        }
        else
        {
            num3 = num - num2;
        }
        return -(long)num3;
    }

    /// <summary>
    /// Reinterprets the pointer as std.agr* and forwards it to lrw; lre does the same starting from
    /// std.agt*.
    /// </summary>
    internal static unsafe void lra(std.afy* a)
    {
        lrw((std.agr*)a);
    }

    /// <summary>
    /// Replaces the first field with lru's result, computed from the same object viewed as std.afs.
    /// </summary>
    internal static unsafe void lrd(std.aey* a)
    {
        *(long*)a = lru((std.afs*)a);
    }

    internal static unsafe void lre(std.agt* a)
    {
        lrw((std.agr*)a);
    }

    /// <summary>
    /// Returns the bound that ltf and lvi check for 32-byte elements: 576460752303423487 × 32 =
    /// 18446744073709551584.
    /// </summary>
    internal static unsafe ulong lsa(std.aey* a)
    {
        return (ulong)576460752303423487UL;
    }

    /// <summary>
    /// Returns the 56-byte limit used in ltg and mbs: 329406144173384850 × 56 =
    /// 18446744073709551600.
    /// </summary>
    internal static unsafe ulong lsf(std.adr* a)
    {
        return (ulong)329406144173384850UL;
    }

    /// <summary>
    /// Forwards the address to ltv as void*.
    /// </summary>
    internal static unsafe void lsy(std.ahe* a)
    {
        ltv((void*)a);
    }

    /// <summary>
    /// Forwards the stored address to lps only when it is nonzero.
    /// </summary>
    internal static unsafe void lsz(std.ahg* a)
    {
        ulong num = (ulong)(*(long*)a);
        if (num != 0UL)
        {
            lps(num);
        }
    }

    /// <summary>
    /// Forwards the stored address to lpt only when it is nonzero.
    /// </summary>
    internal static unsafe void lta(std.ahh* a)
    {
        ulong num = (ulong)(*(long*)a);
        if (num != 0UL)
        {
            lpt(num);
        }
    }

    /// <summary>
    /// Forwards to lud.
    /// </summary>
    internal static unsafe void ltc(std.ahb* a)
    {
        lud(a);
    }

    internal static unsafe std.agp* ltd(std.agq* a, ulong _Count)
    {
        void* result;
        if (_Count > 461168601842738790UL)
        {
            gve();
        }
        ulong num = _Count * 40UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (std.agp*)result;
    }

    /// <summary>
    /// 32-byte element allocator typed as std.afl*. 128 elements are exactly 4096 bytes and take
    /// gvt.
    /// </summary>
    internal static unsafe std.afl* ltf(std.afs* a, ulong _Count)
    {
        void* result;
        if (_Count > 576460752303423487UL)
        {
            gve();
        }
        ulong num = _Count * 32UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (std.afl*)result;
    }

    internal static unsafe global::LINE* ltg(std.aft* a, ulong _Count)
    {
        void* result;
        if (_Count > 329406144173384850UL)
        {
            gve();
        }
        ulong num = _Count * 56UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (global::LINE*)result;
    }

    /// <summary>
    /// Same 32-byte element bound as lsa; luc below returns the same value.
    /// </summary>
    internal static unsafe ulong ltz(std.aff* a)
    {
        return 576460752303423487UL;
    }

    internal static unsafe ulong luc(std.afg* a)
    {
        return 576460752303423487UL;
    }

    /// <summary>
    /// Forwards the stored address to ltv only when it is nonzero.
    /// </summary>
    internal static unsafe void lum(std.ahl* a)
    {
        ulong num = (ulong)(*(long*)a);
        if (num != 0UL)
        {
            ltv((void*)num);
        }
    }

    /// <summary>
    /// Same 24-byte element bound as ktw.
    /// </summary>
    internal static unsafe ulong lur(std.afd* a)
    {
        return 768614336404564650UL;
    }

    /// <summary>
    /// Returns the bound used by the 4-byte allocator lwh: 4611686018427387903 × 4 =
    /// 18446744073709551612.
    /// </summary>
    internal static unsafe ulong lvg(std.ahe* a)
    {
        return (ulong)4611686018427387903UL;
    }

    /// <summary>
    /// 24-byte allocator typed for boost.detail.adt.
    /// </summary>
    internal static unsafe boost.detail.adt* lvh(std.agk* a, ulong _Count)
    {
        void* result;
        if (_Count > 768614336404564650UL)
        {
            gve();
        }
        ulong num = _Count * 24UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (boost.detail.adt*)result;
    }

    /// <summary>
    /// 32-byte allocator for stored_vertex arrays; lvj below does the same for the agn variant.
    /// </summary>
    internal static unsafe boost.detail.agl.config.stored_vertex* lvi(std.agm* a, ulong _Count)
    {
        void* result;
        if (_Count > 576460752303423487UL)
        {
            gve();
        }
        ulong num = _Count * 32UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (boost.detail.agl.config.stored_vertex*)result;
    }

    internal static unsafe boost.detail.agn.config.stored_vertex* lvj(std.ago* a, ulong _Count)
    {
        void* result;
        if (_Count > 576460752303423487UL)
        {
            gve();
        }
        ulong num = _Count * 32UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (boost.detail.agn.config.stored_vertex*)result;
    }

    /// <summary>
    /// Reinterprets the pointer as std.ahr* and forwards it to lwa.
    /// </summary>
    internal static unsafe void lvs(std.ahp* a)
    {
        lwa((std.ahr*)a);
    }

    /// <summary>
    /// Returns the bound that ltd checks for 40-byte elements.
    /// </summary>
    internal static unsafe ulong lvv(std.afh* a)
    {
        return 461168601842738790UL;
    }

    /// <summary>
    /// Returns the bound that lwn checks for 16-byte elements: 1152921504606846975 × 16 =
    /// 18446744073709551600.
    /// </summary>
    internal static unsafe ulong lwf(std.ahb* a)
    {
        return (ulong)1152921504606846975UL;
    }

    /// <summary>
    /// Allocator with 4-byte int elements. 1024 ints reach the 4096-byte threshold and go to gvt.
    /// </summary>
    internal static unsafe int* lwh(std.ahf* a, ulong _Count)
    {
        void* result;
        if (_Count > 4611686018427387903UL)
        {
            gve();
        }
        ulong num = _Count * 4UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (int*)result;
    }

    /// <summary>
    /// Passes the stored first field to mdw as an address.
    /// </summary>
    internal static unsafe void lwm(boost.aht* a)
    {
        mdw((void*)(*(long*)a));
    }

    /// <summary>
    /// 16-byte element allocator. 256 elements are exactly 4096 bytes and take gvt.
    /// </summary>
    internal static unsafe boost.detail.ahc* lwn(std.ahk* a, ulong _Count)
    {
        void* result;
        if (_Count > 1152921504606846975UL)
        {
            gve();
        }
        ulong num = _Count * 16UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (boost.detail.ahc*)result;
    }

    /// <summary>
    /// Iterator inequality on the first 8-byte field.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool lwp(boost.iterators.ahx* lhs, boost.iterators.ahx* rhs)
    {
        return *(long*)lhs != *(long*)rhs;
    }

    /// <summary>
    /// Ignores the first argument and passes x to mdw.
    /// </summary>
    internal static unsafe void lxb(boost.aeq* a, byte* x)
    {
        mdw((void*)x);
    }

    /// <summary>
    /// Aligns currentTile against one already fixed neighbor. Among relations whose Neighbor is in
    /// fixedTiles, it picks the one with the largest correction weight and passes it with
    /// currentTile to AlignTileRelation.
    /// </summary>
    internal static void MeanderOptimizer_ProcessTile(global::calnera.alignment.AlignmentAlgorithm alg, global::System.Collections.Generic.List<global::calnera.alignment.Tile> fixedTiles, global::calnera.alignment.Tile currentTile)
    {
        global::calnera.alignment.TileRelation tileRelation = (global::calnera.alignment.TileRelation)null;
        // Holds the best weight so far. Starting at 0 with a strict > means only a positive weight
        // can be chosen. If nothing qualifies, tileRelation stays null and null is passed to
        // AlignTileRelation.
        float num = 0f;
        global::calnera.alignment.TileRelation[] relations = currentTile.Relations;
        for (int i = 0; i < relations.Length; i++)
        {
            global::calnera.alignment.TileRelation tileRelation2 = relations[i];
            // Relations to tiles not yet fixed are skipped entirely, so their corrections are
            // neither reused nor computed.
            if (fixedTiles.Contains(tileRelation2.Neighbor))
            {
                // When enabled, a non-empty correction found on the reverse relation is inverted
                // and copied here. This happens before the emptiness check below, so the
                // calculation is then skipped for this relation.
                if (alg.CheckForInverseAlignment)
                {
                    global::calnera.alignment.TileRelation inverse = tileRelation2.GetInverse();
                    if ((object)inverse != null)
                    {
                        global::calnera.alignment.AlignmentCorrection correction = inverse.Correction;
                        if (!correction.IsEmpty)
                        {
                            tileRelation2.Correction = inverse.Correction.Invert();
                        }
                    }
                }
                // Computes a correction only when neither an earlier result nor the inverse
                // supplied one. The weight read next is whatever this call left in Correction.
                if (tileRelation2.Correction.IsEmpty)
                {
                    alg.CalculateAlignmentCorrectionForRelation(tileRelation2);
                }
                // The strict comparison keeps the first of equal weights; for example, weights
                // 0.4, 0.9 and 0.9 select the second relation.
                if ((double)tileRelation2.Correction.Weight > (double)num)
                {
                    num = tileRelation2.Correction.Weight;
                    tileRelation = tileRelation2;
                }
            }
        }
        global::calnera.alignment.AlignTileUtil.AlignTileRelation(tileRelation, currentTile);
    }

    /// <summary>
    /// Among tiles whose Right is greater than previousTile's, returns the one with the smallest
    /// Top, or null if none qualifies. previousTile itself can never qualify, because its Right is
    /// not greater than its own.
    /// </summary>
    internal static global::calnera.alignment.Tile SelectRightTile(global::calnera.alignment.Tile previousTile, global::System.Collections.Generic.List<global::calnera.alignment.Tile> availableTiles)
    {
        global::calnera.alignment.Tile tile = null;
        int num = int.MaxValue;
        foreach (global::calnera.alignment.Tile tile2 in availableTiles)
        {
            // Because num starts at int.MaxValue, the first qualifying tile always passes, and <=
            // lets a later tile with the same Top replace it. Example: with a previous Right of
            // 100 and candidates (Right 150, Top 20), (Right 120, Top 10) and (Right 90, Top 0),
            // the second is returned, since the third is not further right.
            if (tile2.Bounds.Right > previousTile.Bounds.Right && tile2.Bounds.Top <= num)
            {
                num = tile2.Bounds.Top;
                tile = tile2;
            }
        }
        return tile;
    }

    /// <summary>
    /// Mirror of SelectRightTile: tiles with a smaller Left than previousTile qualify, and the
    /// smallest Top wins, with ties going to the later tile.
    /// </summary>
    internal static global::calnera.alignment.Tile SelectLeftTile(global::calnera.alignment.Tile previousTile, global::System.Collections.Generic.List<global::calnera.alignment.Tile> availableTiles)
    {
        global::calnera.alignment.Tile tile = null;
        int num = int.MaxValue;
        foreach (global::calnera.alignment.Tile tile2 in availableTiles)
        {
            if (tile2.Bounds.Left < previousTile.Bounds.Left && tile2.Bounds.Top <= num)
            {
                num = tile2.Bounds.Top;
                tile = tile2;
            }
        }
        return tile;
    }

    /// <summary>
    /// Tiles whose Bottom is greater than previousTile's qualify, and the largest Right wins.
    /// Starting from int.MinValue guarantees the first qualifying tile is taken, and &gt;= gives
    /// ties to later tiles. Returns null when none qualifies.
    /// </summary>
    internal static global::calnera.alignment.Tile SelectBottomRightTile(global::calnera.alignment.Tile previousTile, global::System.Collections.Generic.List<global::calnera.alignment.Tile> availableTiles)
    {
        global::calnera.alignment.Tile tile = null;
        int num = int.MinValue;
        foreach (global::calnera.alignment.Tile tile2 in availableTiles)
        {
            if (tile2.Bounds.Bottom > previousTile.Bounds.Bottom && tile2.Bounds.Right >= num)
            {
                num = tile2.Bounds.Right;
                tile = tile2;
            }
        }
        return tile;
    }

    /// <summary>
    /// Same Bottom condition as SelectBottomRightTile, but the smallest Left wins, with ties going
    /// to the later tile.
    /// </summary>
    internal static global::calnera.alignment.Tile SelectBottomLeftTile(global::calnera.alignment.Tile previousTile, global::System.Collections.Generic.List<global::calnera.alignment.Tile> availableTiles)
    {
        global::calnera.alignment.Tile tile = null;
        int num = int.MaxValue;
        foreach (global::calnera.alignment.Tile tile2 in availableTiles)
        {
            if (tile2.Bounds.Bottom > previousTile.Bounds.Bottom && tile2.Bounds.Left <= num)
            {
                num = tile2.Bounds.Left;
                tile = tile2;
            }
        }
        return tile;
    }

    /// <summary>
    /// Returns the first 32-bit field of the point.
    /// </summary>
    internal static unsafe int lyt(global::calnera.alignment.Point* a)
    {
        return *(int*)a;
    }

    /// <summary>
    /// Placement delete with an empty body.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, z.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Forwards to lzm; lzb below does the same to lzo.
    /// </summary>
    internal static unsafe void lza(std.dk* a)
    {
        lzm(a);
    }

    internal static unsafe void lzb(std.dn* a)
    {
        lzo(a);
    }

    /// <summary>
    /// Same as lqb: returns the handle's target as ValueType.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe global::System.ValueType lzd(dl* a)
    {
        return (global::System.ValueType)((global::System.Runtime.InteropServices.GCHandle)new global::System.IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Returns the 8-byte element bound that mbr checks.
    /// </summary>
    internal static unsafe ulong maz(std.dk* a)
    {
        return 2305843009213693951UL;
    }

    /// <summary>
    /// Returns the 56-byte element bound that mbs checks.
    /// </summary>
    internal static unsafe ulong mbd(std.dn* a)
    {
        return 329406144173384850UL;
    }

    /// <summary>
    /// Empty body.
    /// </summary>
    internal static unsafe void mbq(std.akl* a)
    {
    }

    /// <summary>
    /// 8-byte allocator for Point arrays, with the same guard, null on zero and 4096-byte split.
    /// </summary>
    internal static unsafe calnera.alignment.Point* mbr(std.akh* a, ulong _Count)
    {
        void* result;
        if (_Count > 2305843009213693951UL)
        {
            gve();
        }
        ulong num = _Count * 8UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (calnera.alignment.Point*)result;
    }

    /// <summary>
    /// 56-byte allocator for SVDLine arrays, using the same bound as ltg.
    /// </summary>
    internal static unsafe SVDLine* mbs(std.akj* a, ulong _Count)
    {
        void* result;
        if (_Count > 329406144173384850UL)
        {
            gve();
        }
        ulong num = _Count * 56UL;
        void* ptr;
        if (num == 0UL)
        {
            ptr = null;
        }
        else if (num >= 4096UL)
        {
            ptr = gvt(num);
        }
        else
        {
            ptr = @new(num);
        }
        result = ptr;
        return (SVDLine*)result;
    }
}
