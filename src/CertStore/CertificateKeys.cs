namespace CertStore {
    using System;

    // The key factories and key parameter holders, moved from SP.cs: they build with the certificate side.
    internal abstract class PrivateKeyFactory {
        protected string algorithm = null;

        protected PrivateKeyFactory(string algorithm) {
            this.algorithm = algorithm;
        }

        public static PrivateKeyFactory CreateFromAlgorithm(string name) {
            return CreateFromAlgorithmAndData(name, null);
        }

        /// <summary>
        /// The name match is exact and case-sensitive. A null name throws NullReferenceException,
        /// and any other name throws a plain Exception rather than a CertException.
        /// </summary>
        public static PrivateKeyFactory CreateFromAlgorithmAndData(string name, string data) {
            if (name.Equals("RSA")) {
                return new RsaKey(data);
            }
            if (name.Equals("DSA")) {
                return new DsaKey(data);
            }
            throw new System.Exception("Unknown private key algorithm: " + name);
        }

        public abstract KeySigner CreateSigner(IKeyPair parameters);

        public abstract KeyVerifier CreateVerifier(IKeyPair parameters);
    }

    internal sealed class KeyPair : IKeyPair {
        private KeyParameter modulus = null;
        private KeyParameter exponent = null;

        public KeyPair(KeyParameter modulus, KeyParameter exponent) {
            this.modulus = modulus;
            this.exponent = exponent;
        }

        public KeyParameter GetModulus() {
            return this.modulus;
        }

        public KeyParameter GetExponent() {
            return this.exponent;
        }
    }

    internal class KeyComponents : IKeyPair {
        private KeyParameter modulus = null;
        private KeyParameter exponent = null;

        public KeyComponents(KeyParameter modulus, KeyParameter exponent) {
            this.modulus = modulus;
            this.exponent = exponent;
        }

        public KeyParameter GetModulus() {
            return this.modulus;
        }

        public KeyParameter GetExponent() {
            return this.exponent;
        }
    }

    internal sealed class ExtendedKeyComponents : KeyComponents {
        private KeyParameter publicExponent = null;
        private KeyParameter primeP = null;
        private KeyParameter primeQ = null;
        private KeyParameter exponentP = null;
        private KeyParameter exponentQ = null;
        private KeyParameter coefficient = null;

        /// <summary>
        /// The private exponent goes to the base class. GetExponent therefore returns the private
        /// exponent, and GetPublicExponent returns the public one.
        /// </summary>
        public ExtendedKeyComponents(KeyParameter modulus, KeyParameter publicExponent, KeyParameter privateExponent, KeyParameter primeP, KeyParameter primeQ, KeyParameter exponentP, KeyParameter exponentQ, KeyParameter coefficient) : base(modulus, privateExponent) {
            this.publicExponent = publicExponent;
            this.primeP = primeP;
            this.primeQ = primeQ;
            this.exponentP = exponentP;
            this.exponentQ = exponentQ;
            this.coefficient = coefficient;
        }

        public KeyParameter GetPublicExponent() {
            return this.publicExponent;
        }

        public KeyParameter GetPrimeP() {
            return this.primeP;
        }

        /// <summary>
        /// These accessors return the remaining constructor arguments in order: Four is primeQ,
        /// Five is exponentP, Six is exponentQ and Seven is coefficient.
        /// </summary>
        public KeyParameter GetComponentFour() {
            return this.primeQ;
        }

        public KeyParameter GetComponentFive() {
            return this.exponentP;
        }

        public KeyParameter GetComponentSix() {
            return this.exponentQ;
        }

        public KeyParameter GetComponentSeven() {
            return this.coefficient;
        }
    }
}
