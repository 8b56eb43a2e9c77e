using System;
using calnera.units.text;

namespace calnera.units.Tests
{
    /// <summary>
    /// Console run of the arithmetic operators and of best-unit formatting over many magnitudes.
    /// </summary>
    class Tests
    {
        static void TestLength()
        {
            // create a length with milli factor
            Length length1 = Length.Millimeters(2000);

            // create a length in base unit
            Length length2 = Length.Meters(4);

            // Addition of two lengths
            Length result = length1 + length2;

            // Subtraction of two lengths
            Length result2 = length1 - length2;

            // Multiplication in combination with unit
            Length result3 = length1 * 3;
            Length result4 = length1 * 3.4;
            Length result5 = 3.4 * length1;

            // Division in combination with unit
            Length result6 = length1 / 3;
            Length result7 = length1 / 3.4;
        }

        static void TestArea()
        {
            // Special calculation to get Area -> Length * Length
            Area value1 = Length.Meters(3) * Length.Millimeters(400);
            Area value2 = Area.SquareMeters(3);

            // Addition of two areas
            Area result = value1 + value2;

            // Subtraction of two areas
            Area result2 = value1 - value2;

            // Multiplication in combination with unit
            Area result3 = result * 3.2;
            Area result4 = 3.2 * result2;

            // Division in combination with unit
            Area result6 = result2/ 2.4;
        }

        static void TestVolume()
        {
            Length length1 = Length.Meters(3);
            Area area1 = Area.SquareMeters(12);

            // The product is accepted in either order, as volume2 shows.
            Volume volume1 = area1 * length1;
            Volume volume2 = length1 * area1;
            Volume volume3 = Volume.CubicMeters(4);

            // Addition of two volumes
            Volume result = volume1 + volume2;

            // Subtraction of two volumes
            Volume result2 = volume1 - volume2;

            // Multiplication in combination with unit
            Volume result3 = volume1 * 3.2;
            Volume result4 = 3.2 * volume1;

            // Division in combination with unit
            Volume result6 = volume1 / 2.4;
        }


        static void TestTime()
        {
            Time time1 = Time.Seconds(5);
            Time time2 = Time.MilliSeconds(200);

            // Addition of two times
            Time result = time1 + time2;

            // Subtraction of two times
            Time result2 = time1 - time2;

            // Multiplication in combination with unit
            Time result3 = time1 * 7.1;
            Time result4 = 7.1 * time1;

            // Division in combination with unit
            Time result6 = time1 / 6.9;

            // Length divided by Speed is used only through var, so its result type is whatever
            // that operator returns.
            var val = Length.Meters(3) / Speed.MeterPerSecond(5);
        }


        static void TestSpeed()
        {
            Speed speed1 = Speed.MeterPerSecond(5);
            // Length divided by Time gives Speed; 3 m over 5 s gives 0.6 m/s.
            Speed speed2 = Length.Meters(3) / Time.Seconds(5);
            Speed speed3 = Length.Millimeters(2) / Time.Seconds(7);

            // Addition of two speeds
            Speed result = speed2 + speed3;

            // Subtraction of two speeds
            Speed result2 = speed2 - speed3;

            // Multiplication in combination with unit
            Speed result3 = speed2 * 5.7;
            Speed result4 = 5.7 * speed2;

            // Division in combination with unit
            Speed result6 = speed2 / 7.3;

            Length result7 = speed2 * Time.Seconds(10);
            // 5000 ms is 5 s, so with speed2 this gives 3 m.
            Length result8 = Time.MilliSeconds(5000) * speed2;
        }

        static void Main(string[] args)
        {
            TestLength();
            TestArea();
            TestVolume();
            TestTime();
            TestSpeed();

            // More or less unit test.
            Console.WriteLine("Steigender Negativer Exponent: ");
            Console.WriteLine(Area.SquareMeters(1.2345));
            Console.WriteLine(Area.SquareMeters(0.12345));
            Console.WriteLine(Area.SquareMeters(0.012345));
            Console.WriteLine(Area.SquareMeters(0.0012345));
            Console.WriteLine(Area.SquareMeters(0.00012345));
            Console.WriteLine(Area.SquareMeters(0.0000123450));
            Console.WriteLine(Area.SquareMeters(0.00000123450));
            Console.WriteLine(Area.SquareMeters(0.000000123450));
            Console.WriteLine(Area.SquareMeters(0.0000000123450));
            Console.WriteLine(Area.SquareMeters(0.00000000123450));
            Console.WriteLine(Area.SquareMeters(0.000000000123450));
            Console.WriteLine(Area.SquareMeters(0.0000000000123450));
            Console.WriteLine(Area.SquareMeters(0.00000000000123450));
            Console.WriteLine(Area.SquareMeters(0.000000000000123450));
            Console.WriteLine(Area.SquareMeters(0.0000000000000123450));
            Console.WriteLine(Area.SquareMeters(0.00000000000000123450));
            Console.WriteLine("Steigender Positiver Exponent: ");
            Console.WriteLine(Area.SquareMeters(1.2345));
            Console.WriteLine(Area.SquareMeters(12.345));
            Console.WriteLine(Area.SquareMeters(123.45));
            Console.WriteLine(Area.SquareMeters(1234.5));
            Console.WriteLine(Area.SquareMeters(12345));
            Console.WriteLine(Area.SquareMeters(123450));
            Console.WriteLine(Area.SquareMeters(1234500));
            Console.WriteLine(Area.SquareMeters(12345000));

            Console.ReadLine();
        }
    }
}
