# The handwritten part of the calnera_core module: the data classes the program maps its .NET
# values to (CalneraCoreAssemblyDescriptor.Mappings). Bounds are inclusive: x1..x2 are both inside.


class Bounds2D(object):
    """A rectangle: its corner and its size."""

    def __init__(self, x: int = 0, y: int = 0, width: int = 0, height: int = 0):
        self.x = x
        self.y = y
        self.width = width
        self.height = height

    def __repr__(self):
        return 'Bounds2D(x=%r, y=%r, width=%r, height=%r)' % (self.x, self.y, self.width, self.height)


class Bounds3D(object):
    """A box of voxels, from (x1, y1, z1) to (x2, y2, z2), both included."""

    def __init__(self, x1: int = 0, x2: int = 0, y1: int = 0, y2: int = 0, z1: int = 0, z2: int = 0):
        self.x1 = x1
        self.x2 = x2
        self.y1 = y1
        self.y2 = y2
        self.z1 = z1
        self.z2 = z2

    def __repr__(self):
        return 'Bounds3D(x1=%r, x2=%r, y1=%r, y2=%r, z1=%r, z2=%r)' % (self.x1, self.x2, self.y1, self.y2, self.z1, self.z2)


class Bounds4D(object):
    """A box of voxels over time points, from (x1, y1, z1, t1) to (x2, y2, z2, t2), both included."""

    def __init__(self, x1: int = 0, x2: int = 0, y1: int = 0, y2: int = 0, z1: int = 0, z2: int = 0, t1: int = 0, t2: int = 0):
        self.x1 = x1
        self.x2 = x2
        self.y1 = y1
        self.y2 = y2
        self.z1 = z1
        self.z2 = z2
        self.t1 = t1
        self.t2 = t2

    def __repr__(self):
        return 'Bounds4D(x1=%r, x2=%r, y1=%r, y2=%r, z1=%r, z2=%r, t1=%r, t2=%r)' % (
            self.x1, self.x2, self.y1, self.y2, self.z1, self.z2, self.t1, self.t2)


class Size2D(object):
    """A width and a height."""

    def __init__(self, width: int = 0, height: int = 0):
        self.width = width
        self.height = height

    def __repr__(self):
        return 'Size2D(width=%r, height=%r)' % (self.width, self.height)


class Point2D(object):
    """A point of whole pixels."""

    def __init__(self, x: int = 0, y: int = 0):
        self.x = x
        self.y = y

    def __repr__(self):
        return 'Point2D(x=%r, y=%r)' % (self.x, self.y)


class PointF2D(object):
    """A point with fractions of pixels."""

    def __init__(self, x: float = 0.0, y: float = 0.0):
        self.x = x
        self.y = y

    def __repr__(self):
        return 'PointF2D(x=%r, y=%r)' % (self.x, self.y)


class Point3D(object):
    """A voxel position."""

    def __init__(self, x: int = 0, y: int = 0, z: int = 0):
        self.x = x
        self.y = y
        self.z = z

    def __repr__(self):
        return 'Point3D(x=%r, y=%r, z=%r)' % (self.x, self.y, self.z)


class Point3DF(object):
    """A position with fractions of voxels."""

    def __init__(self, x: float = 0.0, y: float = 0.0, z: float = 0.0):
        self.x = x
        self.y = y
        self.z = z

    def __repr__(self):
        return 'Point3DF(x=%r, y=%r, z=%r)' % (self.x, self.y, self.z)
