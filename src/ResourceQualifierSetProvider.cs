/*
 * Builds, for each instrument family, two fixed collections of resource qualifiers, and each
 * collection is a ResourceQualifierSet wrapped around a new array of new qualifier objects. A
 * caller picks a concrete provider and calls either factory. The two methods share no state, so
 * they can be called in any order and any number of times. Every set built here starts with
 * VoidResourceQualifier. Native sets hold mostly the family's own qualifiers, while each full set
 * adds qualifiers from other model namespaces and reaches 30 entries.
 */
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Bench {
   /// <summary>
   /// Base contract for all family providers: two parameterless factories, so code that holds the
   /// base type can get either collection without knowing the family.
   /// </summary>
   public abstract class ResourceQualifierSetProvider {
      /// <summary>
      /// Returns the family's own qualifiers plus qualifiers from other model namespaces. In each
      /// subclass here, this set repeats every native entry and adds more.
      /// </summary>
      public abstract ResourceQualifierSet CreateFullQualifiers();
      /// <summary>
      /// Returns the family's own qualifiers, with VoidResourceQualifier first. In most overrides
      /// it also ends with the three Swm* input qualifiers.
      /// </summary>
      public abstract ResourceQualifierSet CreateNativeQualifiers();
   }

   /// <summary>
   /// Unqualified qualifier names bind through the using directives at the top of the file. The
   /// 415xC and B2900A types are written out in full because names such as HpSmuQualifier exist in
   /// several namespaces, and a short name would bind to the imported type instead.
   /// </summary>
   public class AgB1500AResourceQualifierSetProvider : ResourceQualifierSetProvider {
      /// <summary>
      /// Holds void, all 22 B1500A qualifiers, the three Swm* inputs, Vsu and Vmu from 415xC, and
      /// HpSmu and Hp2910Smu from B2900A, for 30 entries. The B1505A subclass inherits this method
      /// unchanged.
      /// </summary>
      public override ResourceQualifierSet CreateFullQualifiers() {
         // A new array and new qualifier instances are built on every call, so two calls never
         // return sets that share qualifier objects.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            // Generics
            new VoidResourceQualifier(),
            // B1500A
            new SmuQualifier(),
            new HpSmuQualifier(),
            new HrSmuQualifier(),
            new MpSmuQualifier(),
            new AsHrSmuQualifier(),
            new HcSmuQualifier(),
            new DualHcSmuQualifier(),
            new PfSmuQualifier(),
            new HvSmuQualifier(),
            new Uhcu500AQualifier(),
            new UhcuQualifier(),
            new HvcuQualifier(),
            new UhvuQualifier(),
            new Uhvu20kVQualifier(),
            new GnduQualifier(),
            new SpguQualifier(),
            new HvSpguQualifier(),
            new WgfmuQualifier(),
            new RsWgfmuQualifier(),
            new NullSmuQualifier(),
            new MfCmuQualifier(),
            new ScuuMfCmuQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier(),
            // 415xC
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VsuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VmuQualifier(),
            // B2900A
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.Hp2910SmuQualifier()
         });
      }
      /// <summary>
      /// Keeps 14 of the 22 B1500A qualifiers and leaves out HcSmu, DualHcSmu, HvSmu, Uhcu500A,
      /// Uhcu, Hvcu, Uhvu and Uhvu20kV. It drops every qualifier from another model namespace,
      /// giving 18 entries with void and the Swm* inputs.
      /// </summary>
      public override ResourceQualifierSet CreateNativeQualifiers() {
         // The same short names are used as in CreateFullQualifiers, so these entries are the same
         // B1500A types as the matching entries of the full set.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            // Generics
            new VoidResourceQualifier(),
            // B1500A
            new SmuQualifier(),
            new HpSmuQualifier(),
            new HrSmuQualifier(),
            new MpSmuQualifier(),
            new AsHrSmuQualifier(),
            new PfSmuQualifier(),
            new GnduQualifier(),
            new SpguQualifier(),
            new HvSpguQualifier(),
            new WgfmuQualifier(),
            new RsWgfmuQualifier(),
            new NullSmuQualifier(),
            new MfCmuQualifier(),
            new ScuuMfCmuQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier()
         });
      }
   }

   /// <summary>
   /// Derives from the B1500A provider, so CreateFullQualifiers returns the same 30-entry set, and
   /// only the native set differs.
   /// </summary>
   public class AgB1505AResourceQualifierSetProvider : AgB1500AResourceQualifierSetProvider {
      /// <summary>
      /// The native set has 16 entries. It adds the eight B1500A qualifiers that the B1500A native
      /// set leaves out, and drops HrSmu, AsHrSmu, Spgu, HvSpgu, Wgfmu, RsWgfmu and ScuuMfCmu.
      /// </summary>
      public override ResourceQualifierSet CreateNativeQualifiers() {
         // Unlike every other native set here, this list has no Swm* input qualifier, and MpSmu
         // comes before HpSmu. All entries are the B1500A types reached through the using
         // directives.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            // Generics
            new VoidResourceQualifier(),
            // B1505A
            new SmuQualifier(),
            new MpSmuQualifier(),
            new HpSmuQualifier(),
            new HcSmuQualifier(),
            new DualHcSmuQualifier(),
            new PfSmuQualifier(),
            new HvSmuQualifier(),
            new Uhcu500AQualifier(),
            new UhcuQualifier(),
            new HvcuQualifier(),
            new UhvuQualifier(),
            new Uhvu20kVQualifier(),
            new GnduQualifier(),
            new NullSmuQualifier(),
            new MfCmuQualifier()
         });
      }
   }

   /// <summary>
   /// Its own qualifiers live in the Ag415xC namespace, which is not imported, so each one is fully
   /// qualified. The B1500A types are also spelled out, even though the using directive would
   /// already reach them.
   /// </summary>
   public class Ag415xCResourceQualifierSetProvider : ResourceQualifierSetProvider {
      /// <summary>
      /// Nine 415xC qualifiers come first, then 15 B1500A ones such as HcSmu, Wgfmu and NullSmu.
      /// B1500A Smu, HpSmu, HrSmu, MpSmu, Gndu, Spgu and HvSpgu are not included, so for those
      /// names this set holds only the 415xC type.
      /// </summary>
      public override ResourceQualifierSet CreateFullQualifiers() {
         // Adding void, the three Swm* inputs and the two B2900A entries gives 1 + 9 + 15 + 3 + 2
         // = 30 entries.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            // Generics
            new VoidResourceQualifier(),
            // 415xC
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.HrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.MpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VsuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.GnduQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.SpguQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.HvSpguQualifier(),
            // B1500A
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.AsHrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HcSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.DualHcSmuQualifier(),
            new  Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.PfSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.Uhcu500AQualifier(),
            new  Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.UhcuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvcuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.UhvuQualifier(),
            new  Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.Uhvu20kVQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.WgfmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.RsWgfmuQualifier(),
            new  Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.NullSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.MfCmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.ScuuMfCmuQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier(),
            // B2900A
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.Hp2910SmuQualifier()
         });
      }
      /// <summary>
      /// Returns void, the nine 415xC qualifiers and the three Swm* inputs, 13 entries, with no
      /// B1500A or B2900A type.
      /// </summary>
      public override ResourceQualifierSet CreateNativeQualifiers() {
         // The 415xC entries here are the same types, listed in the same order, as the 415xC block
         // at the head of the full set.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            // Generics
            new VoidResourceQualifier(),
            // 415xC
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.HrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.MpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VsuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.GnduQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.SpguQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.HvSpguQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier()
         });
      }
   }

   /// <summary>
   /// Its own qualifiers come from the AgE5270B namespace, which is not imported, so they are
   /// written out in full. None of these E5270B qualifiers appears in any other provider's full
   /// set.
   /// </summary>
   public class AgE5270BResourceQualifierSetProvider : ResourceQualifierSetProvider {
      /// <summary>
      /// Seven E5270B qualifiers come first, then 15 B1500A ones: every B1500A qualifier except
      /// Smu, HpSmu, HrSmu, MpSmu, AsHrSmu, Gndu and NullSmu, since the E5270B list already
      /// supplies those names. With void, Swm*, Vsu/Vmu and the two B2900A entries, the total is
      /// 30.
      /// </summary>
      public override ResourceQualifierSet CreateFullQualifiers() {
         // One AsHrSmuQualifier below uses the shorter Instrumentation.Models prefix, which C#
         // looks up outward from the enclosing namespace until it reaches Agilent.B1500.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            // Generics
            new VoidResourceQualifier(),
            // E5270B
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.HrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.MpSmuQualifier(),
            new Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.AsHrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.GnduQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.NullSmuQualifier(),
            // B1500A
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HcSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.DualHcSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.PfSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.Uhcu500AQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.UhcuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvcuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.UhvuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.Uhvu20kVQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SpguQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvSpguQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.WgfmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.RsWgfmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.MfCmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.ScuuMfCmuQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier(),
            // 415xC
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VsuQualifier(),
            new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VmuQualifier(),
            // B2900A
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.Hp2910SmuQualifier()
         });
      }
      /// <summary>
      /// Returns void, the seven E5270B qualifiers and the three Swm* inputs, 11 entries.
      /// </summary>
      public override ResourceQualifierSet CreateNativeQualifiers() {
         // Every E5270B entry here is fully qualified, and the list matches the E5270B block of
         // the full set in content and order.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            // Generics
            new VoidResourceQualifier(),
            // E5270B
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.HrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.MpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.AsHrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.GnduQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface.NullSmuQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier()
         });
      }
   }

   /// <summary>
   /// The full set mixes fully qualified names with names written from Instrumentation.Models, and
   /// both forms lead to the same Agilent.B1500.Instrumentation types. Neither set contains an
   /// E5270B qualifier.
   /// </summary>
   public class AgB2900AResourceQualifierSetProvider : ResourceQualifierSetProvider {
      /// <summary>
      /// Four B2900A qualifiers come first, then 20 B1500A ones: every B1500A qualifier except Smu
      /// and NullSmu. With void, Swm* and Vsu/Vmu, the total is 30.
      /// </summary>
      public override ResourceQualifierSet CreateFullQualifiers() {
         // B1500A HpSmuQualifier sits beside B2900A HpSmuQualifier, so this set holds two distinct
         // types with the same simple name. Because the B2900A types lead the list, there is no
         // B2900A block at the end.
         return new ResourceQualifierSet(new ResourceQualifier[] {
            new VoidResourceQualifier(),
            // B2900A
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.Hp2910SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.NullSmuQualifier(),
            // B1500A
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HrSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.MpSmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.AsHrSmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HcSmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.DualHcSmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.PfSmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvSmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.Uhcu500AQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.UhcuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvcuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.UhvuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.Uhvu20kVQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.GnduQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SpguQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvSpguQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.WgfmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.RsWgfmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.MfCmuQualifier(),
            new Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.ScuuMfCmuQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier(),
            // 415xC
            new Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VsuQualifier(),
            new Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.VmuQualifier()
         });
      }
      /// <summary>
      /// Returns void, the four B2900A qualifiers and the three Swm* inputs, 8 entries.
      /// </summary>
      public override ResourceQualifierSet CreateNativeQualifiers() {
         return new ResourceQualifierSet(new ResourceQualifier[] {
            new VoidResourceQualifier(),
            // Native qualifiers
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.HpSmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.Hp2910SmuQualifier(),
            new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.NullSmuQualifier(),
            // B2200A
            new SwmInputResourceQualifier(),
            new SwmCoaxialInputResourceQualifier(),
            new SwmTriaxialInputResourceQualifier()
         });
      }
   }
}
