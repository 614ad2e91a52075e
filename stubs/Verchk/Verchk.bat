#!/bin/sh
# Stand-in for Verchk.bat of the HD-CONV-USB-300 package, which asks the converter for its firmware
# version and leaves the answer in output.txt in its folder. There is no converter here: its version
# comes from the environment variable HD_CONV_USB_300_FW; unset means no device ("Unknown").
echo "firmware version: ${HD_CONV_USB_300_FW:-Unknown}" > output.txt
cat output.txt
