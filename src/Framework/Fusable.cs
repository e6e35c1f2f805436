namespace Framework
{
	/**
	 * Defines the state of LEDs
	 * */
	public class Fusable
	{
		public const int MAX_LEDS = 4;

		/**
		 * Defines the fusable's identifer, as reported by a FusionCore Bluetooth advertising packet
		 * */
		public FusableId Id { get; set; }

        /**
		 * Defines the current zero-indexed slot that this figure is plugged into
		 * */
        public int Slot { get; private set; }

        public byte[] EcdsaSignature { get; set; }

        public FusableVerificationState VerificationState { get; set; }

        public bool IsVerified { get { return VerificationState == FusableVerificationState.VerifiedSuccess; } }

        public Led[] Leds { get; private set; }

        public Fusable(int _slot, FusableId _id = null)
        {            
            Slot = _slot;
            Id = _id;
        }

        public int AllLedMask
        {
            get
            {
                // Mask with one bit per enabled LED, e.g. 3 LEDs gives (1 << 3) - 1 = 7. Leds is
                // null until SetLedConfiguration runs, so this throws before then.
                return ((1 << Leds.Length) - 1);
            }
        }


        /// <summary>
        /// Each argument is a colour count per position; zero means no LED there and is skipped, so
        /// Leds is compacted and its indices need not match the argument positions.
        /// </summary>
        public void SetLedConfiguration(params byte[] ledColors)
        {
            int numberOfLedsEnabled = 0;
            // count the number of configurations of TRUE in the addessable array
            for (int i = 0; i < ledColors.Length; i++)
            {
                if (ledColors[i] != 0)
                {
                    numberOfLedsEnabled++;
                }
            }

            // initialise + fill the addressable leds
            Leds = new Led[numberOfLedsEnabled];
            int ledIndex = 0;
            for (int i = 0; i < ledColors.Length; i++)
            {
                if (ledColors [i] != 0)
                {
                    Leds[ledIndex++] = new Led()
                    {
                        NumberOfSupportedColors = ledColors[i]
                    };
                }
            }

        }
    }
}
