[RES]
81150.C=Error!
81182.C=Contoso Software Activation
81183.C=Check and activate
81184.C=Cancel
81187.C=Activation failed
81192.C=Enter licence code:
81193.C=Please wait, activating ...
